/*
 * Base for one recorded editor change that can report whether it still differs and can be applied
 * again.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsEditorChange : GraphicsBase
    {
        protected string m_Name;

        public string Name
        {
            get { return m_Name; }
        }

        public abstract bool HasChanged { get; }

        public abstract void Apply(GraphicsEditorUndo redo);
    }
}
