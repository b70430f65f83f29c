using System;
using System.Collections.Generic;
using System.Reflection;

namespace GraphicsEngine.Messaging
{
    /// <summary>
    /// Delivers messages to the recipients registered for the message type and token. Recipients
    /// are held weakly unless keepTargetAlive is set, so a recipient that is no longer used drops
    /// out; Unregister removes all of a recipient's registrations.
    /// </summary>
    public class Messenger
    {
        private static readonly Messenger s_Default = new Messenger();

        public static Messenger Default
        {
            get { return s_Default; }
        }

        /// <summary>
        /// The recipient's weak reference decides when a registration dies; Action holds the
        /// handler strongly, Target and Method hold it weakly.
        /// </summary>
        private class Registration
        {
            public Type MessageType;
            public object Token;
            public WeakReference Recipient;
            public Delegate Action;
            public WeakReference Target;
            public MethodInfo Method;

            public bool IsAlive
            {
                // Target is null only when Action is set, and the Action check comes first.
                get { return Recipient.IsAlive && (Action != null || Target.IsAlive); }
            }

            public void Execute(object message)
            {
                if (Action != null)
                {
                    // Exceptions from the handler arrive wrapped in TargetInvocationException,
                    // here and through Method.Invoke.
                    Action.DynamicInvoke(message);
                    return;
                }
                object target = Target.Target;
                if (target != null)
                {
                    Method.Invoke(target, new[] { message });
                }
            }
        }

        private readonly List<Registration> m_Registrations = new List<Registration>();

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action, bool keepTargetAlive = false)
        {
            if (recipient == null || action == null)
                return;
            var r = new Registration
            {
                MessageType = typeof(TMessage),
                Token = token,
                Recipient = new WeakReference(recipient)
            };
            // With keepTargetAlive, or a static method with no target, the delegate is kept
            // strongly; otherwise its target is held weakly.
            if (keepTargetAlive || action.Target == null)
            {
                r.Action = action;
            }
            else
            {
                r.Target = new WeakReference(action.Target);
                r.Method = action.Method;
                // When the target is the recipient itself, only weak references are kept, so
                // registering does not keep the recipient alive.
                if (!ReferenceEquals(action.Target, recipient))
                {
                    // a closure has no other owner, so it lives as long as the registration
                    r.Action = action;
                }
            }
            lock (m_Registrations)
            {
                m_Registrations.Add(r);
            }
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false)
        {
            Register(recipient, null, action, keepTargetAlive);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            Registration[] l;
            lock (m_Registrations)
            {
                // Dead registrations are purged on every send. Handlers run on a copy outside the
                // lock, so they can register or unregister, and such changes take effect from the
                // next send.
                m_Registrations.RemoveAll(x => !x.IsAlive);
                l = m_Registrations.ToArray();
            }
            foreach (Registration r in l)
            {
                // The type must match exactly, so a handler for a base type gets no derived
                // messages; a null token matches only null.
                if (r.MessageType == typeof(TMessage) && Equals(r.Token, token) && r.IsAlive)
                {
                    r.Execute(message);
                }
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Unregister(object recipient)
        {
            if (recipient == null)
                return;
            lock (m_Registrations)
            {
                // Also drops registrations whose recipient has already been collected.
                m_Registrations.RemoveAll(x => !x.Recipient.IsAlive || ReferenceEquals(x.Recipient.Target, recipient));
            }
        }
    }
}
