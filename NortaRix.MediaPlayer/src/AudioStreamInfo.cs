/*
 * Audio stream description that MediaStreamInfoCS copies field by field from native memory.
 */
namespace NortaRix.MediaPlayer
{
    public struct AudioStreamInfo
    {  
        public string codec;
        public int channels;
        public int sampleRate;
        public int bitsPerSample;
        public int format;
    }
}
