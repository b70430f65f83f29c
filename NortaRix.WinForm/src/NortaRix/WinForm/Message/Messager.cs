/*
 * Publishes and subscribes typed messages over the toolkit's shared StrongReferenceMessenger
 * through one process-wide instance. Send wraps each message in a VZMessageBox<T> and sends it on
 * this instance's token channel. Register and RegisterOnMainThread both go through InnerRegister,
 * which builds a VZMessageRegisterId holding the action and filter. It then subscribes a lambda
 * that forwards each box's payload to that object along with the thread flag. The returned
 * registration object is what callers keep to end the subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.CompilerServices;

namespace NortaRix.WinForm.Message
{
    public class Messager : NortaRix.WinForm.Message.IMessager
    {
        public IVZMessageUIInvoker Invoker { get; set; }
        /// <summary>
        /// The constructor is private, so this field holds the only instance, and all sends and
        /// registrations share its Token.
        /// </summary>
        private static Messager messager1 = new Messager();
        public static Messager Instance 
        {
            get 
            {
                return messager1;
            }
        }
        private readonly MessageToken Token = new MessageToken("{47BFA5C6-B623-4B1D-82A4-7235E0A6DA6A}");
        private Messager()
        {
           
        }
        public void Send<T>(T msg, string contract = null, 
            [CallerFilePath]string filePath = null,
            [CallerMemberName]string memberName = null, 
            [CallerLineNumber]int lineNumber = -1)
        {
            // The messenger routes by exact message type, so wrapping makes T the routing key:
            // Send<Derived> produces a VZMessageBox<Derived> and does not reach a Register<Base>
            // handler.
            var msgBox = new VZMessageBox<T>(msg);
            StrongReferenceMessenger.Default.Send<VZMessageBox<T>, MessageToken>(msgBox, Token);
        }

        private IDisposable InnerRegister<T>(Action<T> doAction, Func<T, bool> exp, bool uiThread, 
            [CallerFilePath]string filePath = null,
            [CallerMemberName]string memberName = null,
            [CallerLineNumber]int lineNumber = -1)
        {
            if (doAction == null)
                throw new ArgumentNullException("doAction");

            var recvr = StrongReferenceMessenger.Default;

            VZMessageRegisterId<T> _registerId = new VZMessageRegisterId<T>(this, Token, doAction, exp);
            recvr.Register<VZEmptyReceiver, VZMessageBox<T>, MessageToken>(_registerId.Receiver, Token, (recv2, messageBox) =>
            {
                _registerId?.Run(messageBox.Msg, uiThread);
            });

            return _registerId;
        }

        public IDisposable Register<T>(Action<T> doAction, Func<T, bool> exp = null, 
            [CallerFilePath]string filePath = null,
            [CallerMemberName]string memberName = null,
            [CallerLineNumber]int lineNumber = -1)
        {
            return InnerRegister(doAction, exp, false, filePath, memberName, lineNumber);
        }

        public IDisposable RegisterOnMainThread<T>(Action<T> doAction, Func<T, bool> exp = null, 
            [CallerFilePath]string filePath = null,
            [CallerMemberName]string memberName = null,
            [CallerLineNumber]int lineNumber = -1)
        {
            return InnerRegister(doAction, exp, true, filePath, memberName, lineNumber);
        }
    }
    public sealed class VZEmptyReceiver
    {

    }
}
