/*
 * Messages are sent and subscribed to by type T. Every method takes compiler-filled caller
 * parameters, which callers leave at their defaults.
 */
using System.Runtime.CompilerServices;

namespace NortaRix.WinForm.Message
{
    public interface IMessager
    {
        /// <summary>
        /// lineNumber defaults to -1, but the compiler puts in the caller's line whenever that
        /// argument is omitted.
        /// </summary>
        void Send<T>(T msg, string contract = null,
            [CallerFilePath] string filePath = null,
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = -1);

        IDisposable Register<T>(Action<T> doAction, Func<T, bool> exp = null,
            [CallerFilePath] string filePath = null,
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = -1);

        IDisposable RegisterOnMainThread<T>(Action<T> doAction, Func<T, bool> exp = null,
            [CallerFilePath] string filePath = null,
            [CallerMemberName] string memberName = null,
            [CallerLineNumber] int lineNumber = -1);
    }
}
