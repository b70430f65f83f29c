/*
 * Holds one message value of type T in a settable Msg property.
 */
namespace NortaRix.WinForm.Message
{
    public sealed class VZMessageBox<T>
    {
        public T Msg { get; set; }

        public VZMessageBox(T msg)
        {
            Msg = msg;
        }
    }



}
