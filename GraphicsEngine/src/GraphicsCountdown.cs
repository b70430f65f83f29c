/*
 * Runs a countdown that changes a displayed TimeSpan by one second on each tick of a one-second
 * System.Timers.Timer. By default it counts down from Start+Duration to Start, and when Reverse is
 * set it counts up from Start to Start+Duration, reading both as ticks. Duration, Start, Reverse
 * and Format live in the GraphicsProperties property bag. Changing any of them while the timer is
 * enabled stops the countdown and resets it through OnDataChanged. StartCountdown, Pause and
 * StopCountdown move State between Stopped, Playing and Paused. Each new text goes to the instance
 * ValueChanged event and to the static CountdownValueChanged event.
 */
namespace GraphicsEngine;

using System;
using System.Xml.Serialization;
using System.Timers;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using GraphicsEngine;

[GraphicsXML("Countdown", true)]
public class GraphicsCountdown : GraphicsProperties, ICloneable
{
    /// <summary>
    /// Tick value where Countdown halts, set only when StartCountdown begins from Stopped: Start
    /// when counting down, Start+Duration when Reverse.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore] private long stop = 0;

    /// <summary>
    /// Raises Elapsed every 1000 ms on a thread-pool thread, so value and state events are raised
    /// off the caller's thread; set to null by DisposeInternal.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore] private System.Timers.Timer timer;

    [XmlIgnore]
    [JsonIgnore] public GraphicsCountdownState State { get; set; }
    [XmlIgnore]
    [JsonIgnore] public TimeSpan DisplayTimeSpan { get; set; }
    [XmlIgnore]
    [JsonIgnore] public string DisplayFormatTimeSpan { get; set; }

    public event EventHandler<GraphicsCountdownState> StateChanged;
    public event EventHandler<string> ValueChanged;
    /// <summary>
    /// Static, so one subscriber hears every countdown; sourceId and element in the args tell the
    /// senders apart.
    /// </summary>
    public static event EventHandler<CountdownValueEventArgs> CountdownValueChanged;

    public const string DURATION_PROPERTY = "Duration";
    public long Duration {
        get { return Convert.ToInt64(GetProperty(DURATION_PROPERTY).Value); }
        // If the stored value is missing or unparsable, current becomes 0, so assigning 0 then
        // counts as no change and OnDataChanged is not called.
        set { long.TryParse(GetProperty(DURATION_PROPERTY)?.Value?.ToString() ?? "0", out long current);
            bool changed = (current != value);
            GetProperty(DURATION_PROPERTY).Value = value;
            if (changed) { OnDataChanged(); }
        }
    }

    public const string START_PROPERTY = "Start";
    public long Start
    {
        get { return Convert.ToInt64(GetProperty(START_PROPERTY).Value); }
        set { long.TryParse(GetProperty(START_PROPERTY)?.Value?.ToString() ?? "0", out long current);
            bool changed = (current != value);
            GetProperty(START_PROPERTY).Value = value;
            if (changed) { OnDataChanged(); }
        }
    } 

    public const string REVERSE_PROPERTY = "Reverse";
    public bool Reverse {
        get { return Convert.ToBoolean(GetProperty(REVERSE_PROPERTY).Value); }
        // Compares lower-cased text, so a stored "True" and a new true count as equal.
        set { bool changed = (GetProperty(REVERSE_PROPERTY)?.Value?.ToString()?.ToLower() != value.ToString().ToLower());
            GetProperty(REVERSE_PROPERTY).Value = value;
            if (changed) { OnDataChanged(); }
        }
    }

    public const string FORMAT_PROPERTY = "Format";
    public string Format
    {
        get { return (GetProperty(FORMAT_PROPERTY).Value != null) ? GetProperty(FORMAT_PROPERTY).Value.ToString() : ""; }
        set
        {
            // A stored value that is not a string compares as null here, so any non-null
            // assignment counts as a change.
            bool changed = (GetProperty(FORMAT_PROPERTY).Value as string != value);
            GetProperty(FORMAT_PROPERTY).Value = value;
            if (changed) { OnDataChanged(); }
        }
    }

    [XmlIgnore]
    [JsonIgnore] public bool CanRun { get { return (Duration > 0); } }

    [XmlIgnore]
    [JsonIgnore] public string element { get; set; }
    [XmlIgnore]
    [JsonIgnore] public int sourceId { get; set; }

    public GraphicsCountdown()
    {
        // The four AddProperty calls must run before any property accessor, because every getter
        // and setter calls GetProperty on these names; the four-argument constructor depends on
        // this() for that.
        timer = new System.Timers.Timer(1000);
        State = GraphicsCountdownState.Stopped;

        AddProperty(DURATION_PROPERTY, 0L);
        AddProperty(START_PROPERTY, 0L);
        AddProperty(REVERSE_PROPERTY, false);
        AddProperty(FORMAT_PROPERTY, "");

        timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
    }

    public GraphicsCountdown(long duration, long start, bool reverse, string format) : this()
    {
        Duration = duration;
        Start = start;
        Reverse = reverse;
        // Single quotes are removed, and FormatBigmmss later adds its own quotes around colons.
        Format = format?.Replace("'", "");
    }

    private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        Countdown();
    }

    private void OnDataChanged()
    {
        // Only a running timer triggers the reset, so editing a paused or stopped countdown leaves
        // it as it is.
        bool running = (timer?.Enabled ?? false);
        if (running) { StopCountdown(null, true); }
    }

    public void StartCountdown(TextObjectBase textObject)
    {
        bool hasTextObject = (textObject != null);
        if (hasTextObject)
        {
            // Removing before adding keeps exactly one subscription of this text object's handler,
            // even when the start, pause and stop methods are called repeatedly.
            ValueChanged -= new EventHandler<string>(textObject.Countdown_ValueChanged);
            ValueChanged += new EventHandler<string>(textObject.Countdown_ValueChanged);
        }

        // Resuming takes one step at once through Countdown; if that step reaches the stop tick,
        // Countdown has already stopped the countdown, so the method returns without restarting
        // the timer.
        bool isStateResume = (State == GraphicsCountdownState.Paused);
        if (isStateResume)
        {
            Countdown();
            if (State == GraphicsCountdownState.Stopped) { return; }
            State = GraphicsCountdownState.Playing;
            timer?.Start();

            StateChanged?.Invoke(this, State);
            return;
        }

        bool isStopped = (State == GraphicsCountdownState.Stopped); 
        if (isStopped)
        {
            // Example: Start 0 and Duration 600,000,000 ticks (60 s), not Reverse: the display
            // starts at 00:01:00, stop is 0, and 60 ticks bring it to zero.
            DisplayTimeSpan = (!Reverse) ? TimeSpan.FromTicks(Start + Duration) : TimeSpan.FromTicks(Start);
            FormatDisplay();

            stop = (Reverse) ? (Start + Duration) : Start;
            State = GraphicsCountdownState.Playing;

            ValueChanged?.Invoke(this, DisplayFormatTimeSpan);
            CountdownValueChanged?.Invoke(this, new CountdownValueEventArgs(sourceId, element, DisplayFormatTimeSpan));

            // With Duration 0 or less, the first value is still published, but State drops back to
            // Stopped without raising StateChanged; a normal start from Stopped also raises no
            // StateChanged.
            bool hasDuration = (Duration > 0);
            if (hasDuration)
            {
                timer.Start();
                return;
            }
            State = GraphicsCountdownState.Stopped;
        }
    }

    public void Pause(TextObjectBase textObject)
    {
        bool hasTextObject = (textObject != null);
        if (hasTextObject)
        {
            ValueChanged -= new EventHandler<string>(textObject.Countdown_ValueChanged);
            ValueChanged += new EventHandler<string>(textObject.Countdown_ValueChanged);
        }

        // Only a playing countdown pauses; a Paused or Stopped one is left as it is.
        bool isPlaying = (State == GraphicsCountdownState.Playing);
        if (isPlaying)
        {
            State = GraphicsCountdownState.Paused;
            timer?.Stop();

            StateChanged?.Invoke(this, State);
        }
    }

    public void StopCountdown(TextObjectBase textObject, bool reset)
    {
        bool hasTextObject = (textObject != null);
        if (hasTextObject) 
        {
            ValueChanged -= new EventHandler<string>(textObject.Countdown_ValueChanged);
            ValueChanged += new EventHandler<string>(textObject.Countdown_ValueChanged);
        }

        // reset false keeps the last shown value, which is how Countdown ends a run; reset true
        // republishes the value computed below.
        bool isStopped = (State == GraphicsCountdownState.Stopped);
        if (!isStopped)
        {
            State = GraphicsCountdownState.Stopped;
            timer.Stop();

            if (reset)
            {
                DisplayTimeSpan = (Reverse) ? TimeSpan.FromTicks(Start + Duration) : TimeSpan.FromTicks(Start);
                FormatDisplay();
                
                ValueChanged?.Invoke(this, DisplayFormatTimeSpan);
                CountdownValueChanged?.Invoke(this, new CountdownValueEventArgs(sourceId, element, DisplayFormatTimeSpan));
            }

            StateChanged?.Invoke(this, State);
        }
    }

    private void FormatDisplay()
    {
        // An empty Format publishes an empty string rather than the raw TimeSpan.
        bool hasFormat = (!string.IsNullOrEmpty(Format));
        DisplayFormatTimeSpan = (hasFormat) ? FormatBigmmss(DisplayTimeSpan, Format) : "";
    }
    
    private void Countdown()
    {
        TimeSpan ts = DisplayTimeSpan;
        // Each tick moves by one second, and the last step is held at the stop tick so the
        // equality at the end holds even when Start and Duration are not whole seconds.
        ts = (Reverse) ? ts.Add(TimeSpan.FromSeconds(1)) : ts.Add(-TimeSpan.FromSeconds(1));
        if ((Reverse) ? (ts.Ticks > stop) : (ts.Ticks < stop)) { ts = TimeSpan.FromTicks(stop); }
        DisplayTimeSpan = ts;
        
        FormatDisplay();

        ValueChanged?.Invoke(this, DisplayFormatTimeSpan);
        CountdownValueChanged?.Invoke(this, new CountdownValueEventArgs(sourceId, element, DisplayFormatTimeSpan));

        // The clamp above makes this exact match reachable in both directions.
        if (ts.Ticks == stop)
        {
            StopCountdown(null, false);
        }
    }

    protected override void DisposeInternal()
    {
        base.DisposeInternal();
        timer?.Dispose();
        timer = null;
    }

    /// <summary>
    /// For a format that starts with "mm", minutes are taken from TotalMinutes and are never
    /// wrapped. Example: 75 min 5 s with "mm:ss" leaves "ss" after removing "mm" and the colon,
    /// giving "05", so the result is "75:05"; 3 minutes is padded to "03". Other formats have their
    /// colons quoted as literals for TimeSpan.ToString, so "hh:mm:ss" becomes "hh':'mm':'ss".
    /// </summary>
    private static string FormatBigmmss(TimeSpan ts, string format)
    {
        bool noFormat = (string.IsNullOrEmpty(format));
        if (noFormat) { return ts.ToString(); }

        var formatToken = format.Replace("'", "");
        bool startsWithMinutes = (formatToken.IndexOf("mm") == 0);
        if (startsWithMinutes)
        {
            string formatSec = formatToken.Replace("mm", "");
            bool startsWithColon = (formatSec.IndexOf(":") == 0); if (startsWithColon) { formatSec = formatSec.Remove(0, 1); }
            string sec = ts.ToString(formatSec);
            sec = (string.IsNullOrEmpty(formatSec)) ? "" : (":" + sec);

            var mins = ts.TotalMinutes; mins = Math.Floor(mins);
            string minsTxt = string.Format("{0:0}", mins);
            bool singleDigit = (minsTxt?.Length == 1); if (singleDigit) { minsTxt = "0" + minsTxt; }

            return minsTxt + sec;
        }
        else
        {
            format = format.Replace("'", "").Replace(":", "':'");
            return ts.ToString(format);
        }
    }

    /// <summary>
    /// Reverses FormatBigmmss. A format not starting with "mm" goes to ParseExact. Otherwise the
    /// last two colon-separated parts are read as minutes and seconds, or a single part as minutes.
    /// Example: "75:05" gives 4505 s, which is 4,505,000 ms; the int cast drops fractional
    /// milliseconds.
    /// </summary>
    private static TimeSpan ParseBigmmss(string text, string format)
    {
        bool hasFormat = (!string.IsNullOrEmpty(format)); if (hasFormat) { format = format.Replace("'", ""); }
        string[] stToken = text.Split(':');

        double min = 0;
        double sec = 0;

        bool exactFormat = (!string.IsNullOrEmpty(format)) && (format.IndexOf("mm") != 0);
        if (exactFormat)
        {
            format = format.Replace(":", "':'");
            return TimeSpan.ParseExact(text, format, null);
        }
        else if (stToken.Length >= 2)
        {
            sec = double.Parse(stToken[stToken.Length - 1]);
            min = double.Parse(stToken[stToken.Length - 2]);
        }
        else if (stToken.Length == 1)
        {
            min = double.Parse(stToken[stToken.Length - 1]);
        }

        double ms = (((min * 60) + sec) * 1000);
        var ts = TimeSpan.FromMilliseconds((int)ms);
        return ts;
    }

    /// <summary>
    /// Goes through the four-argument constructor, so only Duration, Start, Reverse and Format
    /// carry over; State, the current display, sourceId, element and event subscribers do not.
    /// </summary>
    public object Clone()
    {
        var clone = new GraphicsCountdown(Duration, Start, Reverse, Format);
        return clone;
    }
}

/// <summary>
/// Immutable payload for the static CountdownValueChanged event: which source and element sent it,
/// and the formatted text.
/// </summary>
public class CountdownValueEventArgs : EventArgs
{
    public CountdownValueEventArgs(int sourceId, string element, string value)
    {
        SourceId = sourceId;
        Element = element;
        Value = value;
    }
    public int SourceId { get; private set; }
    public string Element { get; private set; }
    public string Value { get; private set; }
}
