namespace NortaRix.WinForm.Message
{
    /// <summary>
    /// A message registration.
    /// </summary>
    public interface IVZMessageRegister
    {
    }
}
