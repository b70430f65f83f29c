/*
 * Runs a background loop that renders all registered instances at the device frame rate. The list
 * is locked for each pass, so AddInstance and RemoveInstance wait for the current frame's stages
 * to finish. Each frame calls four stages in order across every instance: write shared surface,
 * render, compose, present. Presented frames are counted for FPS. Dispose stops the loop and waits
 * for the thread.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace GraphicsEngine
{
	public class GraphicsRenderer : GraphicsBase
	{
		private List<GraphicsInstance> m_Instances;
		private System.Threading.Thread m_Thread;
		private bool m_ThreadExit;
		private int m_FPS;
        private int m_Interval;
		/// <summary>
		/// Frames presented since the last read. The finally block resets the counter after the
		/// return value has been taken.
		/// </summary>
		public int FPS {
			get {
			    try {
			        return m_FPS;
			    }
			    finally {
			        m_FPS = 0;
			    }
			}
		}
		public GraphicsRenderer(GraphicsDevice d)
		{
			m_Instances = new List<GraphicsInstance>();
			m_ThreadExit = false;
			m_FPS = 0;
			// Frame length in 100-ns ticks; see GraphicsRational.ToInterval.
			m_Interval = d.FrameRate.ToInterval();
			m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(RenderThread));
			// A background thread does not keep the process alive on its own.
			m_Thread.IsBackground = true;
            m_Thread.Start();
		}
		public void AddInstance(GraphicsInstance i)
		{
			lock (m_Instances)	{
				m_Instances.Add(i);
			}
		}
		public void RemoveInstance(GraphicsInstance i)
		{
			lock (m_Instances)	{
				m_Instances.Remove(i);
			}
		}
		private void RenderThread()
		{
		    try {
			    long time = 0L;
			    Stopwatch s = Stopwatch.StartNew();
			    bool rendered = false;
			    while (!m_ThreadExit)	{
		            rendered = false;
				    // Each stage runs over every instance before the next stage starts. A failure is
				    // logged and stops only that instance's stage, so the loop and the other
				    // instances go on.
				    lock (m_Instances)	{
				        foreach (GraphicsInstance i in m_Instances) {
                            Run(i.WriteSharedSurface, "GraphicsRenderer.WriteSharedSurface");
						}
                        foreach (GraphicsInstance i in m_Instances) {
                            Run(i.Render, "GraphicsRenderer.Render");
						}
                        foreach (GraphicsInstance i in m_Instances) {
                            Run(i.Compose, "GraphicsRenderer.Compose");
						}
                        foreach (GraphicsInstance i in m_Instances) {
                            // The frame is counted if at least one instance's Present returns
                            // true.
                            if (Run(i.Present, "GraphicsRenderer.Present"))
						        rendered = true;
						}
					}

				    if (rendered)	{
				        ++m_FPS;
				    }

				    // time is the ideal schedule in ticks, and elapsed milliseconds × 10,000 is
				    // the real one. After an overrun, time lags behind, so the following frames
				    // skip the sleep until they catch up. At 333,333 ticks per frame, frame 3 is
				    // due at 999,999 ticks, about 100 ms.
				    time += m_Interval;

					// wait for rest of the time
					while (time > s.ElapsedMilliseconds * 10000)	{
						Thread.Sleep(1);
					}
				}
			}
			catch (Exception e)	{
				// Reached only by an exception outside the per-stage Run calls. The thread logs it
				// and ends.
				ProjectData.SetProjectError(e);
				Exception ex = e;
				GraphicsLogging.WriteError(ex, "GraphicsRenderer.Thread");
				ProjectData.ClearProjectError();
			}
		}
		private static void Run(Action a, string category)
		{
		    // Action stages always report false, so only Present can mark a frame as rendered.
		    Run(() => { a(); return false; }, category);
		}
		private static bool Run(Func<bool> a, string category)
		{
		    try {
		        return a();
		    }
		    catch (Exception e)	{
				ProjectData.SetProjectError(e);
				Exception ex = e;
				GraphicsLogging.WriteError(ex, category);
				ProjectData.ClearProjectError();
				return false;
			}
		}
		protected override void DisposeInternal()
		{
			if (m_Thread != null)	{
				// The loop reads the flag once per frame, so Join can wait through one more frame
				// and its sleep.
				this.m_ThreadExit = true;
				this.m_Thread.Join();
				m_Thread = null;
			}
			base.DisposeInternal();
		}
	}
}
