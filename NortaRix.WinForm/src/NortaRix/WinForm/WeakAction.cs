using System.Reflection;
using System.Runtime.CompilerServices;

namespace NortaRix.WinForm
{
    /// <summary>
    /// An action that does not keep its target object alive: once the target is collected,
    /// Execute does nothing. A static method, a closure (whose compiler-made target only the action
    /// holds) or keepTargetAlive keep the action itself.
    /// </summary>
    public class WeakAction
    {
        private readonly Action strongAction;
        private readonly MethodInfo method;
        private readonly WeakReference target;

        public WeakAction(Action action, bool keepTargetAlive)
        {
            if (keepTargetAlive || action.Target == null || action.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                strongAction = action;
                return;
            }
            method = action.Method;
            target = new WeakReference(action.Target);
        }

        public void Execute()
        {
            if (strongAction != null)
            {
                strongAction();
                return;
            }
            var t = target.Target;
            if (t != null)
                method.Invoke(t, null);
        }
    }
}
