/*
 * Contract for objects that receive property-change notifications and can be given a parent.
 */
namespace GraphicsEngine
{
    public interface IChangeEvent
    {
        void OnPropertyChanged(GraphicsPropertyEventArgs e);
        void SetParent(IChangeEvent e);
    }
}
