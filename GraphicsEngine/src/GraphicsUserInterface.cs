namespace GraphicsEngine
{
    /// <summary>
    /// What the editor needs from the program hosting it: cursor, clipboard, and notices about
    /// edits, undo and errors. The notices do nothing unless the host overrides them.
    /// </summary>
    public abstract class GraphicsUserInterface
    {
        public abstract void SetCursor(GraphicsCursor c);

        public abstract void SetClipboard(string value);

        public abstract string GetClipboard();

        public virtual void BeginObjectsUpdating()
        {
        }

        public virtual void EndObjectsUpdating()
        {
        }

        public virtual void OnObjectsChanged()
        {
        }

        public virtual void OnObjectsEdited()
        {
        }

        /// <summary>
        /// Asks the user to confirm; without a host to ask, the answer is yes.
        /// </summary>
        public virtual bool OnShowConfirmation(string message)
        {
            return true;
        }

        public virtual void OnShowError(string message)
        {
        }

        public virtual void OnUndoApplied()
        {
        }

        public virtual void OnUndoUpdated()
        {
        }
    }
}
