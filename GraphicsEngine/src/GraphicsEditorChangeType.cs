/*
 * Kinds of change an editor reports for objects and their properties, and the add, update or
 * remove changes for storyboards.
 */
namespace GraphicsEngine
{
    public enum GraphicsEditorChangeType
    {
        PropertyValue,
        AddObject,
        RemoveObject,
        UpdateObject,
        MoveObject,
        ChangeObject,
        RenameObject
    }
    public enum GraphicsEditorChangeStoryboardType
    {
        Update, 
        Add,
        Remove
    }
}
