/*
 * String keys for engine messages. Every value equals its constant's name, so a listener matches
 * the same message whether it uses the constant or the literal text, and renaming a constant would
 * not change the key.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// Tokens of the messages the engine sends through Messenger.Default.
    /// </summary>
    public static class GraphicsMessagerTokens
    {
        public const string GraphicsTimelinePositionChanged = "GraphicsTimelinePositionChanged";
        public const string GraphicsTimelineStateChanged = "GraphicsTimelineStateChanged";
        public const string MediaObjectCreatedToken = "MediaObjectCreatedToken";
        public const string MediaObjectDiposedToken = "MediaObjectDiposedToken";
        public const string MuteMediaObjectToken = "MuteMediaObjectToken";
        public const string VolumeMediaObjectToken = "VolumeMediaObjectToken";
        /// <summary>
        /// The four playback commands (pause, play, replay and stop) form one group of animation
        /// messages.
        /// </summary>
        public const string PauseAnimationToken = "PauseAnimationToken";
        public const string PlayAnimationToken = "PlayAnimationToken";
        public const string ReplayAnimationToken = "ReplayAnimationToken";
        public const string StopAnimationToken = "StopAnimationToken";
        public const string VideoFrameTimerRenderToken = "VideoFrameTimerRenderToken";
    }
}
