using System;

namespace NortaRix.GTTitleRender
{
    /// <summary>
    /// The numeric values are explicit, so existing members must keep their numbers when new ones
    /// are added.
    /// </summary>
    public enum GTAnimationState : int
    {
        Running  = 0,
        Paused   = 1,
        Complete = 2
    }

    /// <summary>
    /// Values are grouped by range: 10 opens, 11 to 20 are pages, 50 closes, 60 and 65 are data
    /// changes, 100 runs continuously. New kinds should keep to these gaps.
    /// </summary>
    public enum GTGraphicsEventType : Int32
    {
        /// <summary>
        /// Unknown / Default type. i.e Animations
        /// </summary>
        None			    = 0,

        /// <summary>
        /// i.e. Opening Transition (In)
        /// </summary>
        TransitionIn	    = 10,
        /// <summary>
        /// Pages run from 11 for Page1 up to 20 for Page10, so the page number is the value minus
        /// 10.
        /// </summary>
        Page1			    = 11,
        Page2			    = 12,
        Page3			    = 13,
        Page4			    = 14,
        Page5			    = 15,
        Page6			    = 16,
        Page7			    = 17,
        Page8			    = 18,
        Page9			    = 19,
        Page10			    = 20,

        /// <summary>
        /// i.e. Closing Transition (Out)
        /// </summary>
        TransitionOut	    = 50,

        DataChangeIn	    = 60,
        DataChangeOut	    = 65,

        /// <summary>
        /// i.e. Ticker
        /// </summary>
        Continuous		    = 100
    }

    /// <summary>
    /// These numbers identify element kinds and must not be renumbered.
    /// </summary>
    public enum GTAnimationPropertyType : int
    {
        TextBlock   = 0,
        QRCode      = 1,
        Ticker      = 2,
        Image       = 3,
        Text3D      = 4,
        Video       = 5,
        Rectangle   = 6
    }

    /// <summary>
    /// Members have no explicit values, so their numbers depend on declaration order; inserting or
    /// reordering members changes them.
    /// </summary>
    public enum GTTitleState
    {
        /// <summary>
        /// Unknown State
        /// </summary>
        None,

        /// <summary>
        /// Setup the new Title. ready to run animations, has not started yet (i.e. cold state)
        /// </summary>
        Setup,

        /// <summary>
        /// Start running the animations (i.e. cold state)
        /// </summary>
        Start,

        /// <summary>
        /// Resume running the animations
        /// </summary>
        Resume,

        /// <summary>
        /// Stop running the animations
        /// </summary>
        Stop,

        /// <summary>
        /// Pause running the animations
        /// </summary>
        Pause,

        /// <summary>
        /// Reset the title to the original state
        /// </summary>
        Reset,

        /// <summary>
        /// Title is completed
        /// </summary>
        Completed,

        /// <summary>
        /// Destory the title
        /// </summary>
        Destory,

        /// <summary>
        /// Enumerate the exposured properties
        /// </summary>
        EnumProperties,

        /// <summary>
        /// Set the value of the specified property
        /// </summary>
        SetProperty,

        /// <summary>
        /// Enumerate the exposured commands
        /// </summary>
        EnumCommand,

        /// <summary>
        /// Send the specified command to trigger
        /// </summary>
        SendCommand,

        /// <summary>
        /// Refresh the current frame
        /// </summary>
        Refresh,

        /// <summary>
        /// Get the duration of the title
        /// </summary>
        GetDuration,

        /// <summary>
        /// enalbe / disable the loop
        /// </summary>
        SetLoop,

        /// <summary>
        /// Seek to the specified duration in miliseconds
        /// </summary>
        Seek,
    }

    /// <summary>
    /// The host implements this and receives engine notifications keyed by animation id.
    /// </summary>
    public interface IGtTitleRenderCallback
    {
        /// <summary>
        /// The returned pointer goes back to the engine for this animation.
        /// </summary>
        IntPtr OnAnimationCreated(Int32 id, Int32 width, Int32 height, Int32 durationMs, Boolean hasAudio, Boolean hasVideo, IntPtr extra);
        void OnAudioFormat(Int32 id, Int32 sampleRate, Int32 channels, Int32 format);
        /// <summary>
        /// Samples are given as a count, so the byte size depends on the channels and format
        /// reported before.
        /// </summary>
        void OnAudioFrame(Int32 id, IntPtr buffer, Int32 samples);
        bool GenThumbnail(string videoPath, string thumbnailPath);
        void OnFrameRendered();
        void OnAnimationProperty(Int32 id, String json);
        void OnAnimationStateChanged(Int32 id, GTAnimationState state);
        /// <summary>
        /// The cmdId identifies which command's timeline has finished.
        /// </summary>
        void OnAnimationTimeLineCompleted(Int32 id, Int32 cmdId);
    }
}
