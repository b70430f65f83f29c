/*
 * Contract for a named data set whose items are found by name or listed, with BeginUpdate and
 * EndUpdate to bracket updates, plus flags for waiting and pending changes.
 */
namespace GraphicsEngine
{
    public interface IGraphicsData
    {
        string Name { get; }

        bool Waiting { get; }
        bool HasChanges { get; }
        IGraphicsDataItem GetItem(string name);
        string[] GetNames();

        void BeginUpdate();
        void EndUpdate();
    }
}
