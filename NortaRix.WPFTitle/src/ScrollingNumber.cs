/*
 * Shows a string as a horizontal row of ScrollingTextBlock children, one per character. Each digit
 * gets a scrollable strip of the ten digits, and any other character gets a block whose only entry
 * is itself. The Loaded handler builds the row first, and later TargetNumber changes rebuild it
 * through SetData. Playback calls such as Start, Stop, Pause, Resume and Seek are forwarded to
 * every child's storyboard. Child Completed events are collected by block ID into one Completed
 * event, and child size changes are summed to size the row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NortaRix.WPFTitle;

public class ScrollingNumber : StackPanel
{
    /// <summary>
    /// Pipe-separated entries for a digit column; only blocks whose TextArray equals this exact
    /// string are marked CanScroll.
    /// </summary>
    private static string TextArray = "1|2|3|4|5|6|7|8|9|0";
    public static readonly DependencyProperty TargetNumberProperty = DependencyProperty.Register("TargetNumber",
        typeof(string), typeof(ScrollingNumber), new PropertyMetadata("", TargetNumbeChanged));

    /// <summary>
    /// Count of scrollable blocks in the current row; this is the threshold that completedSet must
    /// reach before Completed is raised.
    /// </summary>
    private int totalCompletedCount;

    /// <summary>
    /// IDs of blocks that reported completion since the last Start; being a set, repeated reports
    /// from one block count once.
    /// </summary>
    private HashSet<string> completedSet = new();

    public ScrollingNumber()
    {
        Orientation = Orientation.Horizontal;
        VerticalAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Center;
        // The row is first built here, because TargetNumbeChanged ignores values set before the
        // element is loaded.
        Loaded += ScrollingNumber_Loaded;
    }

    public event EventHandler? Completed;
    public event EventHandler? CurrentTimeInvalidated;

    private void ScrollingNumber_Loaded(object? sender, RoutedEventArgs e)
    {
        SetData(TargetNumber);
    }

    /// <summary>
    /// Write-only; it only reaches children that exist now, so blocks created by a later SetData
    /// keep their own default.
    /// </summary>
    public bool Immediate
    {
        set
        {
            foreach (var child in Children)
                if (child is ScrollingTextBlock scrollingTextBlock)
                    scrollingTextBlock.Immediate = value;
        }
    }

    private ScrollingTextBlock CreateTextBlock(string textArray)
    {
        var block = new ScrollingTextBlock
        {
            TextArray = textArray,
            CanScroll = textArray == TextArray
        };

        block.SizeChanged += T_SizeChanged;
        block.Completed += T_Completed;
        block.CurrentTimeInvalidated += T_CurrentTimeInvalidated;
        // This 5-unit right margin is why T_SizeChanged adds 5 per child to the summed width.
        block.Margin = new Thickness(0, 0, 5, 0);
        return block;
    }

    private void T_CurrentTimeInvalidated(object? sender, EventArgs e)
    {
        CurrentTimeInvalidated?.Invoke(this, e);
    }

    private void T_Completed(object? sender, EventArgs e)
    {
        var block = sender as ScrollingTextBlock;
        if (block == null) return;
        completedSet.Add(block.ID);
        // Example: with four scrollable digits, Completed is raised when the fourth distinct ID
        // arrives, and raised again on any later report before the next Start clears the set.
        if (completedSet.Count >= totalCompletedCount) Completed?.Invoke(this, e);
    }

    private void SetData(string targetNumber)
    {
        // A null or empty value leaves the current row and its storyboards as they are.
        if (string.IsNullOrEmpty(targetNumber)) return;
        var preIndentCount = targetNumber.Length;
        if (Children.Count > 0)
        {
            // Old blocks have their storyboards stopped and removed before the children are
            // dropped, and Completed is raised for the replaced row if the element is loaded.
            foreach (ScrollingTextBlock child in Children)
            {
                child.StopScrollLoop();
                child.RemoveScrollLoop();
            }

            if (IsLoaded) Completed?.Invoke(this, EventArgs.Empty);
        }

        Children.Clear();
        var totalTextBlocks = targetNumber.Length;
        var totalIndentCount = totalTextBlocks - preIndentCount;
        if (totalIndentCount < 0) totalIndentCount = 0;
        totalCompletedCount = 0;

        for (var i = 0; i < preIndentCount; i++)
        {
            var isDigit = false;
            // Each character is tested on its own. For "12:5", '1', '2' and '5' become digit
            // strips targeting themselves, and ':' becomes a one-entry block showing ":".
            if (int.TryParse(targetNumber[i].ToString(), out var digit)) isDigit = true;
            var block = CreateTextBlock(isDigit ? TextArray : targetNumber[i].ToString());
            // Only digit blocks raise the completion threshold, so a value with no digits leaves
            // it at zero.
            if (block.CanScroll) totalCompletedCount++;
            if (totalTextBlocks > i)
                block.TargetText = TargetNumber[totalIndentCount + i].ToString();
            else
                block.TargetText = "0";
            Children.Add(block);
        }
    }

    private void T_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        double width = 0;
        double height = 0;

        foreach (var o in Children)
        {
            var block = o as ScrollingTextBlock;
            if (block != null)
            {
                if (block.RenderSize.Height > height) height = block.RenderSize.Height;
                width += block.RenderSize.Width;
            }
        }

        // Keeps the previous size until at least one child has a nonzero measured width and
        // height.
        if (double.IsNaN(width) || double.IsNaN(height) || width == 0 || height == 0) return;

        // Example: three blocks 12 wide and 20 high give Width 36 + 3 × 5 = 51 and Height 20.
        Width = width + Children.Count * 5;
        Height = height;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
    }

    public string TargetNumber
    {
        get => (string)GetValue(TargetNumberProperty);
        set => SetValue(TargetNumberProperty, value);
    }

    private static void TargetNumbeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d as ScrollingNumber is not { } s)
            return;
        // Values that are unchanged, or that arrive before load, are not applied here; the Loaded
        // handler builds from whatever value is current then.
        if (e.NewValue == e.OldValue) return;
        if (s.IsLoaded)
            s.SetData((string)e.NewValue);
    }

    public void Start()
    {
        // Clearing the set starts completion counting afresh for this run, and each block is
        // stopped before Begin so it replays its storyboard.
        completedSet.Clear();
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
            {
                block.StopScrollLoop();
                block.StartScrollLoop();
            }
    }

    public void Stop()
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.StopScrollLoop();
    }

    public void Remove()
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.RemoveScrollLoop();
    }

    public void Pause()
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.PauseScrollLoop();
    }

    public void Resume()
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.ResumeScrollLoop();
    }

    public void Restart()
    {
        // Both calls go to every child block; nothing here begins playback again, so Start is
        // still needed afterwards.
        Stop();
        Seek(0);
    }

    public void Seek(double sec)
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.Seek(sec);
    }

    /// <summary>
    /// Unlike Seek, WPF applies this position at once instead of on the next tick.
    /// </summary>
    public void SeekAlignedToLastTick(double sec)
    {
        foreach (var obj in Children)
            if (obj is ScrollingTextBlock block)
                block.SeekAlignedToLastTick(sec);
    }
}
