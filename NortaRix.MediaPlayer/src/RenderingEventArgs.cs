/*
 * Event payloads raised by MediaPlayer. The rendering args carry the native frame pointer and a
 * byte length; video adds dimensions and stride, and audio adds Samples, which MediaPlayer fills
 * with the sample rate. MediaOpenedEventArgs carries the audio format and stays at zeros when the
 * stream has no audio.
 */
using System;

namespace NortaRix.MediaPlayer
{
    public abstract class RenderingEventArgs : EventArgs
    {
        protected RenderingEventArgs(IntPtr buffer, int bufferLength)
        {
            this.Buffer = buffer;
            this.BufferLength = bufferLength;
        }

        /// <summary>
        /// Points into native memory handed to a frame callback; MediaPlayer creates and raises
        /// these args inside that callback.
        /// </summary>
        public IntPtr Buffer { get; private set; }

        public int BufferLength { get; set; }
    }

    public sealed class RenderingVideoEventArgs : RenderingEventArgs
    {
        public RenderingVideoEventArgs(IntPtr buffer, int bufferLength, int width, int height, int bufferStride)
            : base(buffer, bufferLength)
        {
            this.Width = width;
            this.Height = height;
            this.BufferStride = bufferStride;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int BufferStride { get; private set; }
    }

    public sealed class RenderingAudioEventArgs : RenderingEventArgs
    {
        public RenderingAudioEventArgs(IntPtr buffer, int bufferLength, int samples)
            : base(buffer, bufferLength)
        {
            this.Samples = samples;
        }

        public int Samples { get; }
    }

    public class MediaOpenedEventArgs : EventArgs
    {
        public MediaOpenedEventArgs(int sampleRate, int channels, int format)
        {
            this.SampleRate = sampleRate;
            this.Channels = channels;
            this.Format = format;
        }

        public MediaOpenedEventArgs()
        {
        }

        public int SampleRate { get; set; }

        public int Channels { get; set; }

        public int Format { get; set; }
    }
}
