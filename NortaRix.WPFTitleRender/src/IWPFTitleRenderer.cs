/*
 * Defines the callbacks a title renderer implements: Init takes the size and a duration in
 * milliseconds, CreateRenderPtr supplies a render target pointer, and the On methods receive
 * finished renders, progress, state changes and errors.
 */
using System;

namespace NortaRix.WPFTitleRender
{
    public interface IWPFTitleRenderer
    {

        bool Init(int width, int height, double durationMS);

        IntPtr CreateRenderPtr();

        void OnRenderFinshied(IntPtr ptr);

        void OnProgress(int value);

        void OnStateChanged(XAMLTitleState state);

        void OnError(Exception ex);
    }

    public enum XAMLTitleState
    {
        None,
        Setup,
        Start,
        Resume,
        Stop,
        Pause,
        Reset,
        Completed,
        Destory,
        EnumProperties,
        SetProperty,
        EnumCommand,
        SendCommand,
        Refresh,
        GetDuration,
        SetLoop,
        Seek,
    }
}
