/*
 * The constructor chooses a strong delegate or a method with a weak target; Execute passes its one
 * parameter through either.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NortaRix.WinForm
{
    /// <summary>
    /// The WeakAction of an action with one parameter.
    /// </summary>
    public class WeakAction<T>
    {
        private readonly Action<T> strongAction;
        private readonly MethodInfo method;
        private readonly WeakReference target;

        public WeakAction(Action<T> action, bool keepTargetAlive)
        {
            // A null Target is a static method. A compiler-generated target is a closure only this
            // delegate holds, which a weak reference would lose at once.
            if (keepTargetAlive || action.Target == null || action.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                strongAction = action;
                return;
            }
            method = action.Method;
            target = new WeakReference(action.Target);
        }

        public void Execute(T parameter)
        {
            if (strongAction != null)
            {
                strongAction(parameter);
                return;
            }
            // The local keeps the target alive between the null check and the call.
            var t = target.Target;
            if (t != null)
                method.Invoke(t, new object[] { parameter });
        }
    }
}
