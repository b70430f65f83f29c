/*
 * Opens the default X display and lists the root window's direct children. Each viewable child
 * that lists WM_DELETE_WINDOW in its WM_PROTOCOLS gets a WM_PROTOCOLS ClientMessage carrying that
 * atom. The buffered requests are flushed, and the display is closed even on failure. Windows are
 * not filtered by owner: every such window on the display gets the request, and the count of those
 * sent is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace nortarix.Tests
{
    /// <summary>
    /// Closes another process's windows on this test's X display the way a window manager's close
    /// button does: a WM_DELETE_WINDOW message to each mapped top-level window that accepts one.
    /// </summary>
    static class X11Windows
    {
        const string X11 = "libX11.so.6";

        [DllImport(X11)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X11)] static extern int XCloseDisplay(IntPtr display);
        [DllImport(X11)] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport(X11)] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport(X11)] static extern int XFree(IntPtr data);
        [DllImport(X11)] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport(X11)] static extern int XGetWMProtocols(IntPtr display, IntPtr window, out IntPtr protocols, out int count);
        [DllImport(X11)] static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
        [DllImport(X11)] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport(X11)] static extern int XFlush(IntPtr display);

        /// <summary>
        /// 192 bytes is the size of Xlib's XEvent union on 64-bit (24 longs); XSendEvent reads a
        /// whole XEvent, so the struct is padded to that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            /// <summary>
            /// The five longs of the message's data; format 32 marks the data as longs.
            /// </summary>
            public IntPtr data0, data1, data2, data3, data4;
        }

        /// <summary>
        /// Mirrors Xlib's XWindowAttributes field by field, with IntPtr for each C long, XID or
        /// pointer. Only map_state is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct XWindowAttributes
        {
            public int x, y, width, height, border_width, depth;
            public IntPtr visual, root;
            public int c_class, bit_gravity, win_gravity, backing_store;
            public IntPtr backing_planes, backing_pixel;
            public int save_under;
            public IntPtr colormap;
            public int map_installed, map_state;
            public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
            public int override_redirect;
            public IntPtr screen;
        }

        /// <summary>Sends the close request; returns how many windows got it.</summary>
        public static int CloseAll()
        {
            var display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
                throw new InvalidOperationException("no X display");
            try
            {
                var protocols = XInternAtom(display, "WM_PROTOCOLS", false);
                var delete = XInternAtom(display, "WM_DELETE_WINDOW", false);
                int sent = 0;
                foreach (var window in TopLevel(display))
                {
                    // A zero status means the call failed. map_state 2 is IsViewable in Xlib,
                    // which skips unmapped windows and those with an unmapped ancestor.
                    if (XGetWindowAttributes(display, window, out var attributes) == 0 || attributes.map_state != 2)
                        continue;
                    if (!Accepts(display, window, delete))
                        continue;
                    // 33 is ClientMessage in X.h. data1, the timestamp, stays 0, which is
                    // CurrentTime.
                    var e = new XClientMessageEvent { type = 33, display = display, window = window, message_type = protocols, format = 32, data0 = delete };
                    // With propagate false and an empty event mask, the X server delivers the
                    // event to the client that created the window.
                    XSendEvent(display, window, false, IntPtr.Zero, ref e);
                    sent++;
                }
                // Xlib buffers requests; flushing sends the events to the server.
                XFlush(display);
                return sent;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        static IEnumerable<IntPtr> TopLevel(IntPtr display)
        {
            var list = new List<IntPtr>();
            // XQueryTree returns nonzero on success. Xlib allocates the children array, so the
            // handles are copied out before XFree.
            if (XQueryTree(display, XDefaultRootWindow(display), out _, out _, out var children, out int count) != 0 && children != IntPtr.Zero)
            {
                for (int i = 0; i < count; i++)
                    list.Add(Marshal.ReadIntPtr(children, i * IntPtr.Size));
                XFree(children);
            }
            return list;
        }

        static bool Accepts(IntPtr display, IntPtr window, IntPtr delete)
        {
            // A zero return means the window has no WM_PROTOCOLS, so there are no atoms to free.
            if (XGetWMProtocols(display, window, out var atoms, out int count) == 0)
                return false;
            bool found = false;
            for (int i = 0; i < count; i++)
                found |= Marshal.ReadIntPtr(atoms, i * IntPtr.Size) == delete;
            XFree(atoms);
            return found;
        }
    }
}
