using System;
using System.Collections.Generic;
using System.Linq;
using GraphicsEngine;
using GTDesigner.Lib.WPF.Helpers;
using GTDesigner.Lib.WPF.Models;
using Xunit;

// The engine keeps process-wide state (its render loop, the messenger): one test at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace GTDesigner.Lib.WPF.Tests
{
    /// <summary>LibHelper builds the timeline's keyframe rows of a KeyFrameTransition, as StoryboardTimeline
    /// does on Bind (Init) and on each edit of a bound object (AddKeyFrames at Position / 10).</summary>
    public class LibHelperTests : IDisposable
    {
        /// <summary>
        /// Each test builds its own factory and instance, and Dispose releases both.
        /// </summary>
        readonly DummyFactory factory = new DummyFactory();
        readonly GraphicsInstance inst;
        readonly TextObject title;
        readonly KeyFrameTransition transition;

        public LibHelperTests()
        {
            inst = factory.CreateInstance(new GraphicsDocument(1280, 720));
            var layer = (LayerObject)inst.Composition[0];
            title = new TextObject(layer.Composition) { Name = "Title", Text = "Hello" };
            title.Location = new GraphicsVector(100, 200, 0);
            layer.Composition.Add(title, false);
            // The transition names its target. CurrentObject finds the title through that name.
            transition = new KeyFrameTransition(layer.Composition) { Object = "Title" };
        }

        public void Dispose()
        {
            inst.Dispose();
            factory.Dispose();
        }

        /// <summary>
        /// Animation From and To are untyped. For Location they hold a GraphicsVector.
        /// </summary>
        static float X(object vector) => ((GraphicsVector)vector).X;

        List<AnimationChidItem> Row(IEnumerable<PropertyAnimationItem> rows, string name) =>
            rows.First(r => r.PropertyName == name).Animations.ToList();

        [Fact]
        public void InitGivesEachEditablePropertyAStartingKeyframeAtItsCurrentValue()
        {
            Assert.Same(title, transition.CurrentObject);
            var rows = new List<PropertyAnimationItem>();
            rows.Init(transition);

            // The four rows come in this order. The Rotate row animates the path
            // "Transform.Rotate", as checked below.
            Assert.Equal(new[] { "Location", "Dimensions", "Rotate", "Opacity" }, rows.Select(r => r.PropertyName));
            Assert.Equal(new[] { "位置", "大小", "旋转", "透明度" }, rows.Select(r => r.PropertyShowName));
            Assert.All(rows, r => Assert.Equal("Title", r.ObjectName));
            Assert.Equal(new[] { "Location", "Dimensions", "Transform.Rotate", "Opacity" },
                rows.Select(r => r.Animations.Single().Animation.Property));
            var start = Row(rows, "Location")[0].Animation;
            // The starting keyframe has no length at position 0. Its From and To are both the
            // current X of 100.
            Assert.Equal(0f, start.StartPosition);
            Assert.Equal(0f, start.StopPosition);
            Assert.Equal(100f, X(start.From));
            Assert.Equal(100f, X(start.To));

            // a second Init (a new Bind) resets only the first keyframe to the object's value now
            rows.AddKeyFrames(transition, 1f, "Location");
            // The title moves after the keyframe at 1 was recorded with X still at 100.
            title.Location = new GraphicsVector(300, 200, 0);
            rows.Init(transition);
            var location = Row(rows, "Location");
            // Only the starting keyframe takes the new 300. The keyframe at 1 keeps the 100 it was
            // recorded with.
            Assert.Equal(300f, X(location[0].Animation.To));
            Assert.Equal(100f, X(location[1].Animation.To));
        }

        [Fact]
        public void EditsAppendKeyframesAndTheTransitionKeepsEveryLiveAnimationInStopOrder()
        {
            var rows = new List<PropertyAnimationItem>();
            rows.Init(transition);

            title.Location = new GraphicsVector(400, 200, 0);
            rows.AddKeyFrames(transition, 1f, "Location");
            title.Location = new GraphicsVector(700, 200, 0);
            rows.AddKeyFrames(transition, 2.5f, "Location");

            var location = Row(rows, "Location").Select(a => a.Animation).ToList();
            // Each segment starts where the previous one stops, and its From is the previous To: 0
            // to 1 runs 100 to 400, and 1 to 2.5 runs 400 to 700.
            Assert.Equal(new[] { 0f, 0f, 1f }, location.Select(a => a.StartPosition));
            Assert.Equal(new[] { 0f, 1f, 2.5f }, location.Select(a => a.StopPosition));
            Assert.Equal(new[] { 100f, 100f, 400f }, location.Select(a => X(a.From)));
            Assert.Equal(new[] { 100f, 400f, 700f }, location.Select(a => X(a.To)));

            // the transition holds each row's animations once, ordered by stop time, none disposed
            var children = Enumerable.Range(0, transition.Children.Count).Select(i => (GraphicsAnimation)transition.Children[i]).ToList();
            // Six animations: three for Location, plus one starting keyframe each for Dimensions,
            // Rotate and Opacity.
            Assert.Equal(6, children.Count);
            // The four zero-length starting keyframes come first, then the Location segments
            // stopping at 1 and 2.5.
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 1f, 2.5f }, children.Select(a => a.StopPosition));
            Assert.All(children, a => Assert.False(a.IsDisposed));
            Assert.Contains(location[1], children);
            Assert.Contains(location[2], children);
        }

        [Fact]
        public void AnEditAtAKeyframeChangesItsValueAndOneInsideASegmentSplitsIt()
        {
            var rows = new List<PropertyAnimationItem>();
            rows.Init(transition);
            title.Location = new GraphicsVector(400, 200, 0);
            rows.AddKeyFrames(transition, 3f, "Location");                // 0 -> 3: 100 -> 400

            title.Location = new GraphicsVector(500, 200, 0);
            rows.AddKeyFrames(transition, 3f, "Location");                // at 3: the value changes
            var location = Row(rows, "Location").Select(a => a.Animation).ToList();
            Assert.Equal(2, location.Count);
            // An edit at an existing stop changes that segment's To and adds no keyframe. Its From
            // stays 100.
            Assert.Equal(500f, X(location[1].To));
            Assert.Equal(100f, X(location[1].From));

            title.Location = new GraphicsVector(150, 200, 0);
            rows.AddKeyFrames(transition, 1f, "Location");                // at 1: 0 -> 1 and 1 -> 3
            location = Row(rows, "Location").Select(a => a.Animation).ToList();
            // Splitting 0 to 3 at 1 adds 0 to 1, running 100 to 150. The old segment becomes 1 to
            // 3, running 150 to 500.
            Assert.Equal(new[] { 0f, 0f, 1f }, location.Select(a => a.StartPosition));
            Assert.Equal(new[] { 0f, 1f, 3f }, location.Select(a => a.StopPosition));
            Assert.Equal(new[] { 100f, 100f, 150f }, location.Select(a => X(a.From)));
            Assert.Equal(new[] { 100f, 150f, 500f }, location.Select(a => X(a.To)));

            title.Location = new GraphicsVector(120, 200, 0);
            rows.AddKeyFrames(transition, 0f, "Location");                // at 0: the first keyframe, From and To
            location = Row(rows, "Location").Select(a => a.Animation).ToList();
            // At 0 the starting keyframe's From and To both take 120, and so does the From of the
            // segment after it.
            Assert.Equal(120f, X(location[0].From));
            Assert.Equal(120f, X(location[0].To));
            Assert.Equal(120f, X(location[1].From));
        }
    }
}
