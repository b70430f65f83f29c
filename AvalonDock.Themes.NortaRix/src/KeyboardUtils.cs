/*
 * Converts a WPF key event into a Windows Forms KeyEventArgs by mapping the key to its virtual-key
 * code and OR-ing in Alt, Shift and Control flags. The modifier flags are read from the live
 * keyboard state when the method runs, not taken from the event. This lets WinForms-style key
 * handling consume WPF input.
 */
using System.Windows.Forms;
using System.Windows.Input;

namespace AvalonDock.Themes
{
    public static class KeyboardUtils
    {
        public static System.Windows.Forms.KeyEventArgs ToWinFormKeyEventArgs(System.Windows.Input.KeyEventArgs e)
        {
            // The cast works because Forms Keys values are Win32 virtual-key codes, which is what
            // KeyInterop returns.
            var convertedKey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key);

            if (IsAlt())
                convertedKey |= System.Windows.Forms.Keys.Alt;

            // When the pressed key is itself a left or right Shift, it collapses to the generic
            // ShiftKey instead of gaining the Shift flag. For example, LeftShift alone yields
            // ShiftKey rather than LShiftKey|Shift. If Alt was OR-ed in first, the equality test
            // fails and the Shift flag is added instead.
            if (IsShift())
            {
                if (convertedKey == System.Windows.Forms.Keys.LShiftKey
                    || convertedKey == System.Windows.Forms.Keys.RShiftKey)
                    convertedKey = System.Windows.Forms.Keys.ShiftKey;
                else
                    convertedKey |= System.Windows.Forms.Keys.Shift;
            }

            // Same collapsing rule as Shift, applied to the left and right Control keys.
            if (IsCtrl())
            {
                if (convertedKey == System.Windows.Forms.Keys.LControlKey
                    || convertedKey == System.Windows.Forms.Keys.RControlKey)
                    convertedKey = System.Windows.Forms.Keys.ControlKey;
                else
                    convertedKey |= System.Windows.Forms.Keys.Control;
            }

            return new System.Windows.Forms.KeyEventArgs(convertedKey);
        }

        /// <summary>
        /// Queries the keyboard state at the moment of the call; either side's key counts.
        /// </summary>
        public static bool IsAlt()
        {
            return Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);
        }

        public static bool IsCtrl()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        public static bool IsShift()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
    }
}
