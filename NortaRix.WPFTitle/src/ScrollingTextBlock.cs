/*
 * A clipped Canvas holds a vertical StackPanel of TextBlocks, one per pipe-separated entry of
 * TextArray. Shifting the panel's Canvas.Top decides which entry shows. Once the panel has a
 * height and TargetText matches an entry, a Storyboard is built: it scrolls to the last entry
 * twice, snapping back to the first each time, then eases onto the target entry with random
 * timings. Setting TargetText while loaded rebuilds that storyboard, and entry size changes resize
 * the canvas and jump the panel straight to the target. The public loop methods drive the
 * storyboard with this element as its controllable owner, and its Completed and
 * CurrentTimeInvalidated events are passed on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NortaRix.WPFTitle;

public class ScrollingTextBlock : Canvas
{
    public static readonly DependencyProperty TextArrayProperty = DependencyProperty.Register("TextArray",
        typeof(string), typeof(ScrollingTextBlock), new PropertyMetadata("", TextArrayChanged));

    public static readonly DependencyProperty TargetTextProperty = DependencyProperty.Register("TargetText",
        typeof(string), typeof(ScrollingTextBlock), new PropertyMetadata(null, TargetTextChanged));

    private static readonly Random m_Random = new();

    private StackPanel m_Panel;

    /// <summary>
    /// Null until the panel has a nonzero height and TargetText matches an entry; while it is null,
    /// every loop method does nothing and State reports Stopped.
    /// </summary>
    private Storyboard? m_Storyboard;

    /// <summary>
    /// A GUID without dashes, which ScrollingNumber uses to count distinct completions.
    /// </summary>
    public string ID { get; private set; }
    public event EventHandler? Completed;

    public event EventHandler? CurrentTimeInvalidated;

    public bool Immediate { get; set; } = true;

    public bool CanScroll { get; set; } = true;

    public ScrollingTextBlock()
    {
        ID = Guid.NewGuid().ToString().Replace("-", "");
        // Clipping hides every entry that falls outside the canvas bounds, so only the entries
        // under the window show.
        ClipToBounds = true;

        m_Panel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
            Orientation = Orientation.Vertical
        };

        Children.Add(m_Panel);
        Loaded += ScrollingTextBlock_Loaded;
        Unloaded += ScrollingTextBlock_Unloaded;
    }

    private void ScrollingTextBlock_Unloaded(object? sender, RoutedEventArgs e)
    {
        // Tears down the storyboard and frees its resource key, so a later AddStoryboard can
        // register a new one without a duplicate-key exception from Resources.Add.
        m_Storyboard?.Stop();
        m_Storyboard?.Remove(this);
        m_Storyboard = null;
        Resources.Remove("storyboard1");
    }

    private void ScrollingTextBlock_Loaded(object? sender, RoutedEventArgs e)
    {
        AddStoryboard();
        Go2TargetText(true, TargetText);
    }

    private void AddStoryboard()
    {
        // Does nothing while a storyboard exists. CreateStoryboard can still return null here, and
        // then the next render-size or TargetText change retries.
        if (m_Storyboard == null)
        {
            m_Storyboard = CreateStoryboard();
            if (m_Storyboard == null) return;
            m_Storyboard.CurrentTimeInvalidated += M_Storyboard_CurrentTimeInvalidated;
            m_Storyboard.Completed += M_Storyboard_Completed;
            Resources.Add("storyboard1", m_Storyboard);
        }
    }

    private void M_Storyboard_Completed(object? sender, EventArgs e)
    {
        Completed?.Invoke(this, e);
    }

    private void M_Storyboard_CurrentTimeInvalidated(object? sender, EventArgs e)
    {
        // Passes on the storyboard clock as sender, not this block.
        CurrentTimeInvalidated?.Invoke(sender, e);
    }

    public string TextArray
    {
        get => (string)GetValue(TextArrayProperty);
        set => SetValue(TextArrayProperty, value);
    }

    private static void TextArrayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d as ScrollingTextBlock is not { } s)
            return;
        s.m_Panel.Children.Clear();

        // Split always yields at least one element, so an empty TextArray produces one empty
        // entry.
        var entries = e.NewValue.ToString().Split('|');
        if (entries.Length == 0) return;
        foreach (var entry in entries) s.CreateTextBlock(entry);
    }

    private void CreateTextBlock(string text)
    {
        var textBlock = new TextBlock
        {
            Text = text
        };

        // Any entry's size change re-measures the whole column.
        textBlock.SizeChanged += T_SizeChanged;

        m_Panel.Children.Add(textBlock);
    }

    private void T_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        double width = 0;
        double height = 0;

        foreach (var o in m_Panel.Children)
        {
            var block = o as TextBlock;
            if (block != null)
            {
                // The canvas takes the widest and the tallest entry. Entries of 9×20 and 11×20
                // give 11×20, a window one entry high when all entries share a height.
                if (block.RenderSize.Width > width) width = block.RenderSize.Width;

                if (block.RenderSize.Height > height) height = block.RenderSize.Height;
            }
        }

        if (double.IsNaN(width) || double.IsNaN(height) || width == 0 || height == 0) return;

        Width = width;
        Height = height;

        // Re-applies the target offset right away, since the entry heights decide where the target
        // sits.
        Go2TargetText(true, TargetText);
    }

    private static Size MeasureString(string candidate, TextBlock t)
    {
        var formattedText = new FormattedText(
            candidate,
            System.Globalization.CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
            t.FontSize,
            Brushes.Black);

        return new Size(formattedText.Width, formattedText.Height);
    }

    public string TargetText
    {
        get => (string)GetValue(TargetTextProperty);
        set => SetValue(TargetTextProperty, value);
    }

    private static void TargetTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d as ScrollingTextBlock is not { } s)
            return;
        // Before load the value is only stored; ScrollingTextBlock_Loaded builds the storyboard
        // and places the panel with it.
        if (s.IsLoaded)
        {
            if (s.m_Storyboard != null)
            {
                // The old storyboard is removed from this owner and its resource key freed, so
                // AddStoryboard builds and registers one for the new target.
                s.m_Storyboard.Remove(s);
                s.m_Storyboard = null;
                s.Resources.Remove("storyboard1");
            }

            s.AddStoryboard();
            s.Go2TargetText(true, s.TargetText);
        }
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        // Each size change retries storyboard creation, which needs a nonzero panel height.
        AddStoryboard();
    }

    private Storyboard? CreateStoryboard()
    {
        if (double.IsNaN(m_Panel.ActualHeight) || m_Panel.ActualHeight == 0) return null;
        // Assumes equal entry heights. A panel 200 high with 10 entries gives 20 per entry and
        // lastEntryTop −180.
        var tbHeight = m_Panel.ActualHeight / m_Panel.Children.Count;

        var firstEntryTop = 0;
        var lastEntryTop = -(m_Panel.ActualHeight - tbHeight);

        var targetTop = CalcTargetTextTop;
        // No storyboard is built when TargetText matches no entry.
        if (targetTop == null) return null;

        var storyboard = new Storyboard();

        var animation = new DoubleAnimationUsingKeyFrames();
        // The timeline: snap to the first entry at 1–3 ms, ease to the last entry over 999–4998
        // ms, repeat that pair once more, then ease to the target over 999–2998 ms.
        var time = TimeSpan.FromMilliseconds(m_Random.Next(1, 4));
        DoubleKeyFrame frame = new DiscreteDoubleKeyFrame(firstEntryTop, time);
        animation.KeyFrames.Add(frame);

        time += TimeSpan.FromMilliseconds(m_Random.Next(999, 4999));
        frame = new EasingDoubleKeyFrame(lastEntryTop, time);
        animation.KeyFrames.Add(frame);

        time += TimeSpan.FromMilliseconds(m_Random.Next(1, 4));
        frame = new DiscreteDoubleKeyFrame(firstEntryTop, time);
        animation.KeyFrames.Add(frame);

        time += TimeSpan.FromMilliseconds(m_Random.Next(999, 4999));
        frame = new EasingDoubleKeyFrame(lastEntryTop, time);
        animation.KeyFrames.Add(frame);

        time += TimeSpan.FromMilliseconds(m_Random.Next(1, 4));
        frame = new DiscreteDoubleKeyFrame(firstEntryTop, time);
        animation.KeyFrames.Add(frame);

        time += TimeSpan.FromMilliseconds(m_Random.Next(999, 2999));
        // A negative offset lifts the panel, so the target entry lines up with the top of the
        // clipped canvas.
        frame = new EasingDoubleKeyFrame(-targetTop.Value, time);
        animation.KeyFrames.Add(frame);

        Storyboard.SetTarget(animation, m_Panel);
        // Animates the attached Canvas.Top of m_Panel, the same value Go2TargetText sets directly.
        Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Top)"));

        storyboard.Children.Add(animation);

        return storyboard;
    }

    public ClockState State => m_Storyboard?.GetCurrentState(this) ?? ClockState.Stopped;

    public void StartScrollLoop()
    {
        // Begin with isControllable true lets Stop, Pause, Resume and Seek address this run
        // through the same owner element.
        m_Storyboard?.Begin(this, true);
    }

    public void StopScrollLoop()
    {
        m_Storyboard?.Stop(this);
    }

    public void RemoveScrollLoop()
    {
        m_Storyboard?.Remove(this);
    }

    public void PauseScrollLoop()
    {
        m_Storyboard?.Pause(this);
    }

    public void ResumeScrollLoop()
    {
        m_Storyboard?.Resume(this);
    }

    public void Seek(double sec)
    {
        m_Storyboard?.Seek(this, TimeSpan.FromSeconds(sec), TimeSeekOrigin.BeginTime);
    }

    public void SeekAlignedToLastTick(double sec)
    {
        m_Storyboard?.SeekAlignedToLastTick(this, TimeSpan.FromSeconds(sec), TimeSeekOrigin.BeginTime);
    }

    private double? CalcTargetTextTop
    {
        get
        {
            double? top = null;
            // Returns the offset of the last matching entry, or null when none matches. With
            // 20-high entries, TargetText "3" as the third entry of "1|2|3|…" gives 40.
            var tbHeight = m_Panel.ActualHeight / m_Panel.Children.Count;
            var i = 0;
            foreach (var obj in m_Panel.Children)
            {
                if (obj is TextBlock block)
                    if (block.Text == TargetText)
                        top = tbHeight * i;

                i++;
            }

            return top;
        }
    }

    public void Go2TargetText(bool immediate, string eqText)
    {
        // There is nothing to position until TextArray has produced entries.
        if (m_Panel.Children.Count == 0) return;

        _ = Canvas.GetTop(m_Panel);

        if (!string.IsNullOrEmpty(eqText))
        {
            // Null when the target is not among the entries, which makes the animated branch
            // below throw.
            var top = CalcTargetTextTop;
            if (!immediate)
            {
                var storyboard = new Storyboard();

                var animation = new DoubleAnimation
                {
                    From = 0, 
                    To = -top!.Value, 
                    AutoReverse = false, 
                    Duration = new Duration(TimeSpan.FromMilliseconds(m_Random.Next(888, 2999)))
                };

                Storyboard.SetTarget(animation, m_Panel);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Top)"));

                storyboard.Children.Add(animation);
            }
            else
            {
                // Immediate placement sets Canvas.Top directly and leaves it unchanged when the
                // text matches no entry.
                if (top.HasValue) Canvas.SetTop(m_Panel, -top.Value);
            }
        }
    }
}
