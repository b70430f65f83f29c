/*
 * Defines an audio media object whose player is created on the first call to Init; the flag makes
 * every later call return without doing anything.
 */
namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Audio", false)]
    public class AudioObject : MediaObject
    {
        public AudioObject(GraphicsCompositionBase c) : base(c, true)
        {
        }

        bool m_IsInited;
        internal void Init()
        {
            if (m_IsInited)
            {
                return;
            }

            m_IsInited = true;

            CreatePlayer();
        }
    }
}
