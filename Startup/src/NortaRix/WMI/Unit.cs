/*
 * Lists data size units declared smallest to largest, so values 0 to 4 rise with size.
 */
namespace NortaRix.WMI
{
    public enum Unit
    {
        B,
        KB,
        MB,
        GB,
        TB
    }
}
