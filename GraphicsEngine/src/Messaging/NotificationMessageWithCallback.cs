using System;

namespace GraphicsEngine.Messaging
{
    /// <summary>
    /// A notification that carries a callback for the recipient to run with its answer.
    /// </summary>
    public class NotificationMessageWithCallback
    {
        private readonly Delegate m_Callback;

        public object Sender { get; private set; }

        public object Target { get; private set; }

        public string Notification { get; private set; }

        public NotificationMessageWithCallback(string notification, Delegate callback)
            : this(null, null, notification, callback)
        {
        }

        public NotificationMessageWithCallback(object sender, string notification, Delegate callback)
            : this(sender, null, notification, callback)
        {
        }

        public NotificationMessageWithCallback(object sender, object target, string notification, Delegate callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            Sender = sender;
            Target = target;
            Notification = notification;
            m_Callback = callback;
        }

        public virtual object Execute(params object[] arguments)
        {
            return m_Callback.DynamicInvoke(arguments);
        }
    }
}
