/*
 * Declares a delegate for handlers that take a sender and plain EventArgs, named for active-state
 * changes.
 */
using NortaRix.IPC;
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace GraphicsEngine
{
    public delegate void ActiveChangedEventHandler(object sender, EventArgs e);
}
