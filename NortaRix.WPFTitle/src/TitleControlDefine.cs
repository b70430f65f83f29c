/*
 * The contract that Helper.LoadTitleDll looks for in a loaded type. It covers playback and seek
 * commands, completion and time events, and property editing: EnumProperty describes each editable
 * element by kind with key/value pairs, and SetProperty changes one value by element and key.
 */
using System;
using System.Collections.Generic;

namespace NortaRix.WPFTitle;

public enum TitlePropertyType
{
    TextBlock,
    QRCode,
    Ticker,
    Image,
    Text3D,
    Video
}

public class TitleProperty
{
    public TitlePropertyType type { get; set; }
    public string element { get; set; } = string.Empty;

    public Dictionary<string, string> properties { get; set; } = new();
}

public interface ITitleControl
{
    event EventHandler Completed;
    event EventHandler CurrentTimeInvalidated;

    void Start();
    void Stop();
    void Pause();
    void Resume();
    void Reset();
    void Seek(double sec);
    void SeekAlignedToLastTick(double sec);

    List<TitleProperty> EnumProperty();
    void SetProperty(string element, string key, string value);
}

public class NortaRixWPFTitleAttritube : Attribute
{
    public NortaRixWPFTitleAttritube()
    {
    }
}
