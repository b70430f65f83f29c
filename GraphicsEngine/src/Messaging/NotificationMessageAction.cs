using System;

namespace GraphicsEngine.Messaging
{
    /// <summary>
    /// 执行指定操作的消息。 <paramref name="callback"/> 为操作方法。
    /// </summary>
    public class NotificationMessageAction : NotificationMessageWithCallback
    {
        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction"/> 实例。
        /// </summary>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(string notification, Action callback)
            : base(notification, callback)
        {
        }

        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction"/> 实例。
        /// </summary>
        /// <param name="sender">该消息的发送方。使用此功能要小心，
        /// 因为发送方可能会通过弱引用的方式保留并传递给消息的接收者。</param>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(object sender, string notification, Action callback)
            : base(sender, notification, callback)
        {
        }

        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction"/> 实例。
        /// </summary>
        /// <param name="sender">该消息的发送方。使用此功能要小心，
        /// 因为发送方可能会通过弱引用的方式保留并传递给消息的接收者。</param>
        /// <param name="target">此消息的预期目标。引用只能以弱引用的方式保留。
        /// 此参数可用于确定消息目标是哪个对象。</param>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(object sender, object target, string notification, Action callback)
            : base(sender, target, notification, callback)
        {
        }

        /// <summary>
        /// 执行回调方法。
        /// </summary>
        public void Execute()
        {
            // The parameterless Action given to any constructor is passed to the base class, and
            // this call runs it through the base class with no arguments. Every constructor form,
            // with or without sender and target, ends up with the same callback.
            base.Execute();
        }
    }

    /// <summary>
    /// 执行指定操作的消息。 <paramref name="callback"/> 为操作方法。
    /// </summary>
    /// <typeparam name="TCallbackParameter">回调操作的参数类型。</typeparam>
    public class NotificationMessageAction<TCallbackParameter> : NotificationMessageWithCallback
    {
        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction{TCallbackParameter}"/> 实例。
        /// </summary>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(string notification, Action<TCallbackParameter> callback)
            : base(notification, callback)
        {
        }

        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction{TCallbackParameter}"/> 实例。
        /// </summary>
        /// <param name="sender">该消息的发送方。使用此功能要小心，
        /// 因为发送方可能会通过弱引用的方式保留并传递给消息的接收者。</param>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(object sender, string notification, Action<TCallbackParameter> callback)
            : base(sender, notification, callback)
        {
        }

        /// <summary>
        /// 创建一个新 <see cref="NotificationMessageAction{TCallbackParameter}"/> 实例。
        /// </summary>
        /// <param name="sender">该消息的发送方。使用此功能要小心，
        /// 因为发送方可能会通过弱引用的方式保留并传递给消息的接收者。</param>
        /// <param name="target">此消息的预期目标。引用只能以弱引用的方式保留。
        /// 此参数可用于确定消息目标是哪个对象。</param>
        /// <param name="notification">要按名称广播的值。</param>
        /// <param name="callback"> </param>
        public NotificationMessageAction(object sender, object target, string notification, Action<TCallbackParameter> callback)
            : base(sender, target, notification, callback)
        {
        }

        /// <summary>
        /// 执行回调方法。
        /// </summary>
        public void Execute(TCallbackParameter parameter)
        {
            // The constructors take Action<TCallbackParameter>, and this signature accepts only
            // that type, so the callback and its argument match at compile time. The parameter is
            // handed to the base class unchanged.
            base.Execute(parameter);
        }
    }
}
