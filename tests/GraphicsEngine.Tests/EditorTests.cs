/*
 * Drives a layer's editor the way a user would: select and drag, nudge with a key, align, change
 * stacking order, copy, paste and delete. Each step is undone and redone through the undo manager
 * of the top composition. Also covers drawing a new rectangle by dragging, adding an image at its
 * native size, caret handling in a device text under backspace, delete, paste and cut, and
 * cropping a layer around its contents. The test device's user-interface object supplies the
 * clipboard.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>The editor on a title: select, move, align, order, copy and paste, undo and redo.</summary>
    public class EditorTests : IDisposable
    {
        readonly TestFactory factory = new TestFactory();

        public void Dispose()
        {
            factory.Dispose();
        }

        [Fact]
        public void EditsAreDoneAndUndoneAndRedone()
        {
            using (var inst = TestUtil.MakeTitle(factory, ""))
            {
                var c = inst.Composition;
                var layer = (LayerObject)c[0];
                var lc = layer.Composition;
                var ed = lc.Editor;
                var t = TestUtil.Find<TextObject>(c, "Title");
                var pic = TestUtil.Find<ImageObject>(c, "Pic");
                // The undo manager belongs to the top composition, even though edits go through
                // the layer composition's editor.
                var undo = c.Undo;

                // click and drag the title by (30, 40)
                var p = new GraphicsVector2(t.X + 5, t.Y + 5);
                // A press inside the title's bounds reports a hit and selects it.
                Assert.True(ed.MouseDown(p, false, false));
                Assert.True(ed.IsSelected(t));
                // A short pause between press and move comes before the drag.
                Thread.Sleep(150);
                ed.MouseMove(new GraphicsVector2(p.X + 30, p.Y + 40), false);
                ed.MouseUp(false, false);
                // The drag moves the title from (100, 200) to (130, 240).
                Assert.Equal(new GraphicsVector(130, 240, 0), t.Location);

                // nudge right, then undo both steps and redo them
                ed.CommandPress(GraphicsCommandKey.Right);
                // One Right press moves the selection one unit, from 130 to 131.
                Assert.Equal(131f, t.X);
                undo.Undo();
                Assert.Equal(130f, t.X);
                // The whole drag undoes as a single step, back to (100, 200).
                undo.Undo();
                Assert.Equal(new GraphicsVector(100, 200, 0), t.Location);
                undo.Redo();
                Assert.Equal(new GraphicsVector(130, 240, 0), t.Location);

                // align to the horizontal centre and bring the title to the front
                var r = lc.Align(GraphicsAlign.Center, t.Bounds);
                // Centring gives X = round((1280 − width) / 2), e.g. a width of 200 gives 540.
                Assert.Equal((float)Math.Round((1280 - t.Width) / 2f), r.X);
                // Z-index 0 is the back. With two objects, the front is 1, so the image drops to
                // 0.
                Assert.Equal(0, lc.GetObjectZIndex(t));
                lc.MoveToFront(t);
                Assert.Equal(1, lc.GetObjectZIndex(t));
                Assert.Equal(0, lc.GetObjectZIndex(pic));

                // copy goes through the user interface's clipboard; paste adds a renamed copy
                ed.Copy();
                // The copy is placed on the clipboard as document XML, with the title's TextBlock
                // element.
                Assert.Contains("TextBlock", factory.TestDevice.UI.Clipboard);
                ed.Paste();
                // The paste is added at the end, index 2, with a new name and the same text, and
                // it becomes the selection.
                Assert.Equal(3, lc.Objects.Length);
                var copy = lc.Objects[2] as TextObject;
                Assert.NotNull(copy);
                Assert.NotEqual("Title", copy.Name);
                Assert.Equal(t.Text, copy.Text);
                Assert.True(ed.IsSelected(copy));

                // delete the copy; undo brings it back, undo of the paste takes it away
                ed.Delete();
                // The delete and the paste are separate undo steps, undone one at a time.
                Assert.Equal(2, lc.Objects.Length);
                undo.Undo();
                Assert.Equal(3, lc.Objects.Length);
                undo.Undo();
                Assert.Equal(2, lc.Objects.Length);
            }
        }

        [Fact]
        public void CreatesAnObjectByDraggingAndAnImageAtItsNativeSize()
        {
            // The image file name is unique per run, and the finally block removes it even if an
            // assertion fails.
            string png = Path.Combine(Path.GetTempPath(), "ge-ed-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(png, TestUtil.Png());
            try
            {
                using (var inst = factory.CreateInstance(new GraphicsDocument(1280, 720)))
                {
                    var lc = ((LayerObject)inst.Composition[0]).Composition;
                    var ed = lc.Editor;
                    // CreateObject names the type to draw. Dragging from (10, 20) to (110, 70)
                    // gives a 100×50 rectangle there, and CreateObject is cleared afterwards.
                    ed.CreateObject = "Rectangle";
                    Assert.True(ed.MouseDown(new GraphicsVector2(10, 20), false, false));
                    ed.MouseMove(new GraphicsVector2(110, 70), false);
                    ed.MouseUp(false, false);
                    var r = Assert.IsType<RectangleObject>(Assert.Single(lc.Objects));
                    Assert.Equal(new GraphicsVector(10, 20, 0), r.Location);
                    Assert.Equal(100f, r.Width);
                    Assert.Equal(50f, r.Height);
                    Assert.Equal("", ed.CreateObject);

                    // the dummy device loads every image as 100x100
                    var img = new ImageObject(lc) { Name = "Pic" };
                    ((GraphicsBitmapSource)img.Bitmap).Source = png;
                    ed.AddImageObject(img);
                    Assert.Equal(100f, img.Width);
                    Assert.Equal(100f, img.Height);
                    Assert.True(ed.IsSelected(img));
                    // Undo removes only the added image, leaving the drawn rectangle.
                    inst.Composition.Undo.Undo();
                    Assert.Single(lc.Objects);
                }
            }
            finally
            {
                File.Delete(png);
            }
        }

        [Fact]
        public void TextEditingAtTheStartLeavesTheCaretThere()
        {
            var ui = factory.TestDevice.UI;
            using (var inst = factory.CreateInstance(new GraphicsDocument(1280, 720)))
            {
                // The device text is created from the properties of a fresh TextObject, so it can
                // be edited without being part of any composition.
                var t = factory.Device.CreateText(new TextObject(inst.Composition).ToProperties());
                t.Text = "abcd";
                t.BeginEdit(new GraphicsVector2());
                t.SelectionStart = 1;
                t.SelectionLength = 0;
                // With the caret at 1, backspace removes 'a' and the caret moves to 0.
                t.KeyPress(ui, '\b');
                Assert.Equal("bcd", t.Text);
                Assert.Equal(0, t.SelectionStart);
                // Delete removes the character after the caret, 'b', and the caret stays at 0.
                t.CommandPress(ui, GraphicsCommandKey.Delete);
                Assert.Equal("cd", t.Text);
                Assert.Equal(0, t.SelectionStart);
                var clip = new GraphicsClipboard();
                clip.SetText("xy");
                clip.ToClipboard(ui);
                // Paste inserts "xy" at the caret and leaves the caret after it, at 2.
                t.Paste(ui);
                Assert.Equal("xycd", t.Text);
                Assert.Equal(2, t.SelectionStart);
                t.SelectionStart = 0;
                t.SelectionLength = 2;
                // With true, the test expects the selected "xy" to be removed, as a cut, leaving
                // "cd" with the caret at 0.
                t.Copy(ui, true);
                Assert.Equal("cd", t.Text);
                Assert.Equal(0, t.SelectionStart);
            }
        }

        [Fact]
        public void CroppingALayerKeepsItsObjectsInPlace()
        {
            using (var inst = factory.CreateInstance(new GraphicsDocument(1280, 720)))
            {
                var layer = (LayerObject)inst.Composition[0];
                layer.Location = new GraphicsVector(100, 50, 0);
                var r = new RectangleObject(layer.Composition) { Name = "Box" };
                r.Location = new GraphicsVector(20, 30, 0);
                r.Dimensions = new GraphicsVector(200, 100, 0);
                layer.Composition.Add(r, false);
                // Cropping moves the layer to the box's place, (100+20, 50+30) = (120, 80). The
                // box moves to (0, 0) inside the layer, and the layer takes the box's width of
                // 200.
                layer.CropLayer();
                Assert.Equal(new GraphicsVector(120, 80, 0), layer.Location);
                Assert.Equal(new GraphicsVector(0, 0, 0), r.Location);
                Assert.Equal(200f, layer.Width);
            }
        }
    }
}
