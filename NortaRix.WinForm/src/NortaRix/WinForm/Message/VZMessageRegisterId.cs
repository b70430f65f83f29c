using System.Diagnostics.Contracts;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Buffers;
using System.Threading;

namespace NortaRix.WinForm.Message
{
    /// <summary>
    /// 消息接收器
    /// </summary>
    /// <typeparam name="T">消息类型</typeparam>
    public sealed class VZMessageRegisterId<T> : IVZMessageRegister, IDisposable
    {
        /// <summary>
        /// 当前唯一ID
        /// </summary>
        public string Id { get; private set; }


        private Action<T> doAction;
        private Func<T, bool> exp;
        private long _IsDisposed = 0;
        private Messager messager;


        /// <summary>
        /// Kept as a long so Interlocked can read and swap it atomically; 1 means disposed and 0
        /// means live.
        /// </summary>
        public bool IsDisposed { get => Interlocked.Read(ref _IsDisposed) == 1; set => Interlocked.Exchange(ref _IsDisposed, value ? 1 : 0); }

        private readonly MessageToken token;

        public VZEmptyReceiver Receiver => receiver;

        private readonly VZEmptyReceiver receiver = new VZEmptyReceiver();


        public VZMessageRegisterId(Messager messager, MessageToken token, Action<T> action, Func<T, bool> exp)
        {

            // Every instance gets a fresh GUID string as its Id.
            var id = Guid.NewGuid().ToString();
            Id = id;
            this.messager = messager;
            this.token = token;
            this.doAction = action;
            this.exp = exp;
        }

        /// <summary>
        /// Hands a message to the action unless this registration is disposed or the filter refuses
        /// it; with uiThread the action runs through the messager's UI invoker.
        /// </summary>
        public void Run(T msg, bool uiThread)
        {
            if (IsDisposed) return;
            if (exp != null && !exp(msg)) return;
            if (uiThread && messager.Invoker != null)
                messager.Invoker.Invoke(() => doAction(msg));
            else
                doAction(msg);
        }

        public void Dispose()
        {

            // Repeated calls return here, so Unregister is reached only by a call that finds the
            // flag clear.
            if (IsDisposed) return;
            IsDisposed = true;
            // Unregisters this receiver's VZMessageBox<T> handler for the token from the shared
            // default messenger, not from the messager field.
            StrongReferenceMessenger.Default.Unregister<VZMessageBox<T>, MessageToken>(receiver, token);

        }

    }
}
