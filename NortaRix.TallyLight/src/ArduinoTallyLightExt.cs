/*
 * Maps an array of pin numbers onto ArduinoTallyLight.Send, switching a pin on when its position
 * in numArray appears in opendArray.
 */
namespace NortaRix
{
    public static class ArduinoTallyLightExt
    {

        public static void SendMany(ArduinoTallyLight arduinoTallyLight, int[] numArray, int[] opendArray)
        {
            for (int i = 0; i < numArray.Length; i++)
            {
                // Non-positive numbers are skipped. Example: numArray {3, 5} with opendArray {1}
                // turns pin 3 off and pin 5 on; a null opendArray turns every listed pin off.
                if (numArray[i] > 0)
                {
                    bool opend = false;
                    if (opendArray != null)
                    {
                        foreach (var item in opendArray)
                        {
                            if (item == i)
                            {
                                opend = true;
                                break;
                            }
                        }
                    }
                    arduinoTallyLight.Send(numArray[i], opend);
                }
            }
        }
    }
}
