/*
 * Checks a title's data items, read by "Object.Property" names, and how changes made between
 * BeginUpdate and EndUpdate reach the text and image objects. This includes an update that arrives
 * while a DataChangeIn storyboard is still running. Also checks TitleFormatter's current-date and
 * count-to-date macros, and CountdownParam's display of minutes past the hour. Each test gets its
 * own temporary folder and factory, and both are released in Dispose.
 */
using System;
using System.IO;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>Data items of a title and the text formatter.</summary>
    public class DataTests : IDisposable
    {
        /// <summary>
        /// TestUtil.NewDir gives each test instance its own folder, so files written by one test
        /// cannot be seen by another.
        /// </summary>
        readonly string dir = TestUtil.NewDir();
        readonly TestFactory factory = new TestFactory();

        public void Dispose()
        {
            factory.Dispose();
            // Errors in deleting the folder are ignored, so a file still held open cannot fail a
            // test whose assertions already passed.
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void DataUpdateSetsTextAndImageItems()
        {
            string png = Path.Combine(dir, "new.png");
            File.WriteAllBytes(png, TestUtil.Png());
            using (var inst = TestUtil.MakeTitle(factory, ""))
            {
                var c = inst.Composition;
                var data = c.GetData();
                Assert.Contains("Title.Text", data.GetNames());
                Assert.Contains("Pic.Source", data.GetNames());
                Assert.Equal("Hello", data.GetItem("Title.Text").Value);

                // Both item changes are grouped between BeginUpdate and EndUpdate and handed over
                // together.
                data.BeginUpdate();
                data.GetItem("Title.Text").Value = "World";
                data.GetItem("Pic.Source").Value = png;
                data.EndUpdate();

                var t = TestUtil.Find<TextObject>(c, "Title");
                var bmp = (GraphicsBitmapSource)TestUtil.Find<ImageObject>(c, "Pic").Bitmap;
                // The new values reach the objects asynchronously, so the test polls until both
                // text and image source have changed.
                Assert.True(TestUtil.WaitFor(() => t.Text == "World" && bmp.Source == png));
                Assert.True(bmp.WaitForImage(5000));
            }
        }

        [Fact]
        public void DataUpdateDuringARunningDataChangeInIsAppliedWhenItEnds()
        {
            using (var inst = TestUtil.MakeTitle(factory, ""))
            {
                var c = inst.Composition;
                var sb = c.GetStoryboard(GraphicsEventType.DataChangeIn);
                // A one-second Fly on the title keeps the DataChangeIn timeline in its Running
                // state long enough for the update to arrive during it.
                var fly = sb.Create("Fly");
                fly.Object = "Title";
                fly.Duration = 1f;
                sb.Animations.Add(fly);
                c.BeginStoryboard(GraphicsEventType.DataChangeIn);
                Assert.True(TestUtil.WaitFor(() => c.TimelineType == GraphicsEventType.DataChangeIn && c.TimelineState == GraphicsTimelineState.Running));

                var data = c.GetData();
                data.BeginUpdate();
                data.GetItem("Title.Text").Value = "World";
                data.EndUpdate();

                var t = TestUtil.Find<TextObject>(c, "Title");
                // The update still reaches the text, and by then the timeline must be stopped or
                // holding, so it is applied after the running animation ends.
                Assert.True(TestUtil.WaitFor(() => t.Text == "World"));
                Assert.True(c.Timeline.StoppedOrHolding);
            }
        }

        [Fact]
        public void TitleFormatterExpandsDateAndCountdownToDateMacros()
        {
            var f = new TitleFormatter();
            Assert.Equal("Year " + DateTime.Now.Year, f.GetFormattedText("Year {0:yyyy}"));
            string past = "{0:2001-01-01 10:00|HH:mm:ss}";
            // With "date|format", the text counts down to that date. A date in the past shows
            // zero, and IsEnd reports it finished.
            Assert.Equal("00:00:00", f.GetFormattedText(past));
            Assert.True(f.IsEnd(past));
            string future = DateTime.Now.AddHours(2).AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss");
            // A target 2 h 1 min ahead shows 02:01:00 less the time taken to run, e.g. 02:00:59,
            // so only the leading "02:0" is checked.
            Assert.StartsWith("02:0", f.GetFormattedText("{0:" + future + "|HH:mm:ss}"));
            // A macro without its closing brace is left as written.
            Assert.Equal("{0:yyyy", f.GetFormattedText("{0:yyyy"));
        }

        [Fact]
        public void CountdownFormatShowsMinutesBeyondAnHourWithQuotedSeparators()
        {
            // 2 h 5 min 5.5 s is shown as 2×60+5 = 125 minutes and 05 seconds, instead of wrapping
            // the minutes at 60.
            Assert.Equal("125:05", CountdownParam.FormatBigmmss(new TimeSpan(0, 2, 5, 5, 500), "mm:ss"));
            // Quoted separators follow custom TimeSpan format rules, and ff adds the 50 hundredths
            // of the half second.
            Assert.Equal("125:05.50", CountdownParam.FormatBigmmss(new TimeSpan(0, 2, 5, 5, 500), "mm':'ss'.'ff"));
        }
    }
}
