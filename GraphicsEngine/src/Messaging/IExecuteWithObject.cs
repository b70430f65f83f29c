/*
 * Contract for a callback bound to a target object that runs with a parameter and can be marked
 * for deletion.
 */
namespace GraphicsEngine.Messaging
{
    public interface IExecuteWithObject
    {
        object Target { get; }

        void ExecuteWithObject(object parameter);

        void MarkForDeletion();
    }
}
