using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GraphicsEngine;

// The engine keeps process-wide state (the title channel's instance, the messenger): one test at a time.
[assembly: Xunit.CollectionBehavior(Xunit.CollectionBehavior.CollectionPerAssembly)]

namespace GraphicsEngine.Tests
{
    /// <summary>The hardware-free factory with a user interface that keeps its clipboard and a
    /// device that remembers the text layouts it made.</summary>
    class TestUserInterface : GraphicsUserInterface
    {
        public string Clipboard = "";
        public override void SetCursor(GraphicsCursor c) { }
        public override void SetClipboard(string value) { Clipboard = value; }
        public override string GetClipboard() { return Clipboard; }
    }

    class TestDevice : DummyDevice
    {
        public readonly TestUserInterface UI = new TestUserInterface();
        public readonly List<GraphicsText> Texts = new List<GraphicsText>();
        public TestDevice(GraphicsRational fps) : base(fps) { }
        public override GraphicsUserInterface GetUserInterface() { return UI; }
        public override GraphicsText CreateText(GraphicsTextProperties props)
        {
            var t = base.CreateText(props);
            lock (Texts) Texts.Add(t);
            return t;
        }
    }

    class TestFactory : DummyFactory
    {
        public override GraphicsDevice CreateDevice() { return new TestDevice(m_FPS); }
        public TestDevice TestDevice => (TestDevice)Device;
    }

    static class TestUtil
    {
        public static string NewDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "ge-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Bytes of an image file (the dummy device keeps them, it does not decode them).</summary>
        public static byte[] Png()
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };
        }

        /// <summary>Polls until the condition holds or 10 s have passed.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                if (cond()) return true;
                Thread.Sleep(20);
            }
            return cond();
        }

        /// <summary>A 1280x720 title in one layer: text "Title", image "Pic" showing png, and a Fly
        /// transition in for Title.</summary>
        public static GraphicsInstance MakeTitle(GraphicsFactory f, string png)
        {
            var inst = f.CreateInstance(new GraphicsDocument(1280, 720));
            var layer = (LayerObject)inst.Composition[0];
            var t = new TextObject(layer.Composition) { Name = "Title", Text = "Hello" };
            t.Location = new GraphicsVector(100, 200, 0);
            layer.Composition.Add(t, false);
            var pic = new ImageObject(layer.Composition) { Name = "Pic" };
            layer.Composition.Add(pic, false);
            ((GraphicsBitmapSource)pic.Bitmap).Source = png;
            var sb = inst.Composition.GetStoryboard(GraphicsEventType.TransitionIn);
            var fly = sb.Create("Fly");
            fly.Object = "Title";
            fly.Duration = 0.5f;
            sb.Animations.Add(fly);
            return inst;
        }

        public static T Find<T>(GraphicsComposition c, string name) where T : GraphicsObject
        {
            return (T)c.FindObject(name);
        }
    }
}
