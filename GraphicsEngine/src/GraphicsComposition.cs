/*
 * Holds a graphics composition: its layers, an optional audio track, and storyboards keyed by
 * event type and data name. It turns those storyboards into timelines that run on one shared
 * clock. BeginStoryboard builds a timeline from the matching storyboards. A Continuous-type
 * timeline starts at once in its own slot; any other is queued. RenderObjects, called per frame,
 * promotes the next queued timeline once the current one is null, stopped or holding, and raises
 * TimelinesCompleted when nothing is left. MediaObjects announced over the messenger with this
 * device's id are tracked in a locked list, which OnTimelinesCompleted uses to pause media. The
 * composition loads from GraphicsDocumentXML and saves back to XML or zip.
 */
using GraphicsEngine.Messaging;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GraphicsEngine
{
    [GraphicsXMLAttribute("Composition", true)]
    public class GraphicsComposition : GraphicsCompositionRenderBase
    {
        /// <summary>
        /// The timeline currently playing. RenderObjects replaces it with the next queued one and
        /// disposes the old one; Clear disposes it and sets it to null.
        /// </summary>
        private GraphicsTimeline m_Timeline;

        /// <summary>
        /// Undo history; a checkpoint count above zero makes IsHasChanged true even when the local
        /// changed flag is false.
        /// </summary>
        private readonly GraphicsEditorUndo m_Undo;

        /// <summary>
        /// Timelines waiting to play, consumed in FIFO order by RenderObjects. Every access that
        /// can race is done under a lock on the queue itself.
        /// </summary>
        private Queue<GraphicsTimeline> m_PendingTimelines;

        /// <summary>
        /// Timeline for Continuous-type storyboards, kept apart from the queue so it runs alongside
        /// whatever queued timeline is current; a new one disposes the previous.
        /// </summary>
        private GraphicsTimeline m_ContinuousTimeline;

        /// <summary>
        /// Storyboards are never edited in place: AddStoryboard swaps in a new array, so readers
        /// that copy this field into a local keep a stable snapshot while they iterate.
        /// </summary>
        private GraphicsStoryboard[] m_Storyboards;

        private GraphicsClock m_Clock;
        /// <summary>
        /// Backing delegate for TimelinesCompleted, updated lock-free by the custom add/remove
        /// accessors below.
        /// </summary>
        private TimelinesCompletedEventHandler TimelinesCompletedEvent;

        #region Audio
        private AudioObject m_Audio;
        private string _oldAudioSource;

        public GraphicsEditorUndo Undo
        {
            get
            {
                return m_Undo;
            }
        }

        public string AudioSource
        {
            get
            {
                // The value lives in the generic property bag registered in the constructor, not
                // in a field, so serialization and property-change handling see it.
                return Conversions.ToString(GetProperty("AudioSource").Value);
            }
            set
            {
                GraphicsProperty audioProp = GetProperty("AudioSource");
                _oldAudioSource = Conversions.ToString(audioProp.Value);

                // Case-insensitive compare, so "A.mp3" replacing "a.mp3" is not treated as a
                // change and does not mark the composition dirty or touch the audio object.
                if (!string.Equals(_oldAudioSource, value, StringComparison.OrdinalIgnoreCase))
                {
                    GetProperty("AudioSource").Value = value;
                    IsHasChanged = true;
                    // IsHasAudio is sticky: once a non-blank source or an audible video has set
                    // it, clearing the source does not set it back to false.
                    IsHasAudio = IsHasAudio || !string.IsNullOrWhiteSpace(value);
                    // Creates the audio object only if none exists yet; an existing one picks up
                    // the new source through OnPropertyChanged instead.
                    InitAudioObject();
                }
            }
           
        }

        public bool IsHasAudio { get; private set; }

        private bool _isMuted;
        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }

            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    // The payload is the flag and the device id joined by a space, e.g. "True
                    // 3f2a…", so that listeners can apply it to media of this device only.
                    Messenger.Default.Send(value + " " + Device.DeviceId, GraphicsMessagerTokens.MuteMediaObjectToken);
                }
            }
        }

        private int _volume = 100;
        public int Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                // Clamped to 0..100 before comparing, e.g. 150 becomes 100 and -5 becomes 0, so
                // out-of-range input never reaches listeners and re-sending the clamped limit is a
                // no-op.
                value = Math.Max(0, Math.Min(value, 100));
                if (_volume != value)
                {
                    _volume = value;
                    // Sent with the same "value deviceId" format as the mute message.
                    Messenger.Default.Send(value + " " + Device.DeviceId, GraphicsMessagerTokens.VolumeMediaObjectToken);
                }
            }
        }

        public AudioObject Audio
        {
            get
            {
                return m_Audio;
            }
        }

        private bool _isChanged;
        public bool IsHasChanged
        {
            get
            {
                // Dirty when the undo history has any checkpoint or the audio source was changed;
                // the private flag alone covers changes made outside undo.
                return m_Undo.CheckpointCount > 0 || _isChanged;
            }
            private set
            {
                _isChanged = value;
            }
        }

        #endregion Audio

        public int LayerCount
        {
            get
            {
                int count = 0;
                // Counts only direct LayerObject entries of m_Objects; the array reference is
                // copied to a local first so the loop works on one snapshot.
                GraphicsObject[] objs = m_Objects;
                for (int i = 0; i < objs.Length; i++)
                {
                    if (objs[i] is LayerObject)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        private bool m_IsAnimationBegin = false;
        public bool IsPlaying
        {
            get
            {
                // Mirrors the clock's Running flag through the RunningChanged handler, and is set
                // back to false when timelines complete or EndStoryboard clears pending work.
                return m_IsAnimationBegin;
            }
        }

        public GraphicsTimelineState TimelineState
        {
            get
            {
                // Read once into a local so a concurrent swap of m_Timeline between the null check
                // and the State read cannot cause a null dereference.
                GraphicsTimeline t = m_Timeline;
                if (t != null)
                {
                    return t.State;
                }
                // No current timeline is reported as Stopped, which lets PlayStoryBoard-style
                // checks treat "never started" like "finished".
                return GraphicsTimelineState.Stopped;
            }
        }

        public GraphicsEventType TimelineType
        {
            get
            {
                GraphicsTimeline t = m_Timeline;
                if (t != null)
                {
                    return t.EventType;
                }
                return GraphicsEventType.None;
            }
        }

        public int QueuedTimelines
        {
            get
            {
                Queue<GraphicsTimeline> queue = m_PendingTimelines;
                if (queue == null)
                {
                    return 0;
                }
                // Count is read under the same lock QueueTimeline and ClearPendingTimelines use,
                // so it is never read mid-update.
                lock (queue)
                {
                    return queue.Count;
                }
            }
        }

        public GraphicsTimeline Timeline
        {
            get
            {
                return m_Timeline;
            }
        }

        public event TimelinesCompletedEventHandler TimelinesCompleted
        {
            add
            {
                // Compare-and-swap loop: combine the handler into the delegate read a moment ago
                // and publish it only if the field still holds that delegate; otherwise retry with
                // the newer value, so concurrent subscribers never lose each other.
                TimelinesCompletedEventHandler current = TimelinesCompletedEvent;
                TimelinesCompletedEventHandler expected;
                do
                {
                    expected = current;
                    TimelinesCompletedEventHandler updated = (TimelinesCompletedEventHandler)System.Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref TimelinesCompletedEvent, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not
                // subscribed leaves the delegate unchanged.
                TimelinesCompletedEventHandler current = TimelinesCompletedEvent;
                TimelinesCompletedEventHandler expected;
                do
                {
                    expected = current;
                    TimelinesCompletedEventHandler updated = (TimelinesCompletedEventHandler)System.Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref TimelinesCompletedEvent, updated, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Chains to the size-based constructor first, so the clock, undo, queue and data objects
        /// exist before LoadDocument or CreateNew use them.
        /// </summary>
        public GraphicsComposition(GraphicsDevice d, GraphicsDocument doc) : this(d, doc.Size, (int?)(doc.Format.AspectValue()))
        {
            GraphicsDocumentXML docXML = doc as GraphicsDocumentXML;
            if (docXML != null)
            {
                LoadDocument(docXML);
                // LoadDocument may already have set IsHasAudio from audible videos; a non-blank
                // AudioSource also sets it, and the audio object is created only after loading so
                // it gets the loaded source.
                IsHasAudio = IsHasAudio || !string.IsNullOrWhiteSpace(AudioSource);
                InitAudioObject();
            }
            else
            {
                // Any non-XML document gets an empty composition with one full-size layer.
                CreateNew();
                AddLayer();
            }
        }

        void GraphicsComposition_RunningChanged(object sender, EventArgs e)
        {
            // Takes the media-list lock because m_IsAnimationBegin is also read and written under
            // it by CheckVideoAnimationPending and OnTimelinesCompleted.
            lock (m_MediaList)
            {
                var clock = sender as GraphicsClock;
                if (clock != null) m_IsAnimationBegin = clock.Running;
            }
        }

        /// <summary>
        /// Media created for this composition's device. The list also serves as the lock for
        /// m_IsAnimationBegin.
        /// </summary>
        List<MediaObject> m_MediaList = new List<MediaObject>();

        public GraphicsComposition(GraphicsDevice d, GraphicsSize sz, int? aspect = null) : base(d)
        {
            // Each composition gives its device a fresh 32-hex-digit id ("N" format has no
            // hyphens). Media and mute/volume messages are matched against this id.
            d.DeviceId = System.Guid.NewGuid().ToString("N");

            // Static switch shared by all MediaObjects, so the last composition constructed
            // decides auto-play for every media object.
            MediaObject.IsGlobalAutoPlay = IsDesignMode;
            // Registered before any object is loaded so media created during LoadDocument are
            // already announced here; Dispose unregisters both handlers.
            Messenger.Default.Register<MediaObject>(this, GraphicsMessagerTokens.MediaObjectCreatedToken, OnMediaCreated);
            Messenger.Default.Register<MediaObject>(this, GraphicsMessagerTokens.MediaObjectDiposedToken, OnMediaDiposed);

            AddProperty("AudioSource", typeof(string));
            m_Storyboards = new GraphicsStoryboard[0];
            GetProperty(WIDTH_PROPERTY).Value = sz.Width;
            GetProperty(HEIGHT_PROPERTY).Value = sz.Height;
            if (aspect != null)
            {
                GetProperty("Aspect").Value = aspect;
            }
            // The clock runs at the device frame rate and is shared by every timeline this
            // composition builds.
            m_Clock = new GraphicsClock(d.FrameRate, this);
            m_Undo = new GraphicsEditorUndo(d.GetUserInterface());
           
            m_PendingTimelines = new Queue<GraphicsTimeline>();
            m_Data = new GraphicsDataComposition(this);

            // Subscribed only after the clock exists; Dispose removes this handler before
            // disposing the clock.
            GetClock().RunningChanged+= new GraphicsClock.RunningChangedEventHandler(GraphicsComposition_RunningChanged);
        }

        private void OnMediaCreated(MediaObject media)
        {
            // The messenger broadcasts to every composition, so media from other devices are
            // ignored; duplicates are also skipped below.
            if (media == null || media.DeviceId != Device.DeviceId)
            {
                return;
            }
            lock (m_MediaList)
            {
                if (!m_MediaList.Contains(media))
                {
                    m_MediaList.Add(media);
                }
            }
        }
        private void OnMediaDiposed(MediaObject media)
        {
            lock (m_MediaList)
            {
                m_MediaList.Remove(media);
            }
        }

        public override void Resize(GraphicsSize sz, int? aspect)
        {
            GraphicsSize origSize = this.Size;
            // Scale factors are taken from the size before base.Resize changes it, e.g. 1920x1080
            // to 1280x720 gives hScale = vScale ≈ 0.667; note ResizeObjects takes vertical first.
            float vScale = (float)(sz.Height / (double)(origSize.Height));
            float hScale = (float)(sz.Width / (double)(origSize.Width));
            base.Resize(sz, aspect);
            ResizeObjects(vScale, hScale);
        }

        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Keeps an already-created audio object in step with the AudioSource property, since
            // InitAudioObject never replaces an existing one.
            if (m_Audio != null && e.Property.Name == "AudioSource")
            {
                m_Audio.Source = this.AudioSource;
            }
        }

        void InitAudioObject()
        {
            // After Dispose no new audio object may be created, otherwise it would be left
            // undisposed.
            if (disposed)
            {
                return;
            }
            string source = this.AudioSource;
            // Creates the object only when there is a source and no audio object yet. An empty
            // source creates nothing, and an existing object is not disposed or replaced here.
            if (!(string.IsNullOrEmpty(source) || m_Audio != null))
            {
                m_Audio = new AudioObject(this);
                m_Audio.Source = source;
                m_Audio.Init();
            }
        }
        public override void RenderObjects()
        {
            // The count is checked without the lock as a cheap per-frame test and checked again
            // under the lock before dequeuing, since another thread may have emptied the queue in
            // between.
            if (m_PendingTimelines.Count > 0)
            {
                // A queued timeline waits until the current one has stopped or is holding, so
                // timelines play one after another and never overlap.
                if (m_Timeline == null || m_Timeline.StoppedOrHolding)
                {
                    GraphicsTimeline t = null;
                    lock (m_PendingTimelines)
                    {
                        if (m_PendingTimelines.Count > 0)
                        {
                            t = m_PendingTimelines.Dequeue();
                        }
                    }
                    if (t != null)
                    {
                        // Passing false keeps the queue intact and only finishes the current
                        // timeline (Finish2 runs in both modes on this path) before it is disposed
                        // and replaced.
                        this.EndStoryboard(false);
                        if (m_Timeline != null)
                        {
                            GraphicsLogging.WriteInfo("EndStoryboard: " + m_Timeline.State.ToString(), "Render");
                            m_Timeline.Dispose();
                        }
                        m_Timeline = t;
                        m_Timeline.Begin();
                        // Begin followed by an immediate Tick makes the new timeline produce its
                        // first frame in this same render pass instead of a frame later.
                        m_Timeline.Tick();
                    }
                    else
                    {
                        // The queue was drained by another thread after the unlocked check, so the
                        // sequence is reported as complete.
                        OnTimelinesCompleted();
                    }
                }
            }
            else
            {
                // With nothing queued, completion is driven by the current timeline reporting a
                // pending event; this can fire on every frame while it keeps reporting one.
                if (m_Timeline != null && m_Timeline.CheckEventPending())
                {
                    OnTimelinesCompleted();
                }
            }
            // Objects are drawn only after the timeline state for this frame has been decided.
            base.RenderObjects();
        }

        private bool CheckVideoAnimationPending(int checkMode)
        {
            // Mode 0 is pending if any media with RepeatBehavior of 1 or more is still animating.
            // Mode 1 adds two rules first: it is pending when animation has not begun, and not
            // pending when no media has RepeatBehavior above 0 (an empty list counts here). Modes
            // 2 and above are always pending.
            switch (checkMode)
            {
                case 0:
                    // 只要有一个，而且未播放完毕就返回真。如果多个循环播放，则等待所有的视频播放完毕后再开始退场
                    lock (m_MediaList)
                    {
                        foreach (MediaObject media in m_MediaList)
                        {
                            if (media.RepeatBehavior >= 1 && media.IsAnimationPending)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                   

                case 1:
                    lock (m_MediaList)
                    { 
                       // Checked before the media scan, so while the clock has not run, mode 1
                       // reports pending even with an empty media list.
                       if (!m_IsAnimationBegin) return true;

                        bool isAllRepeatForever = true;
                        foreach (MediaObject media in m_MediaList)
                        {
                            if (media.RepeatBehavior > 0)
                            {
                                isAllRepeatForever = false;
                                break;
                            }
                        }
                        if (isAllRepeatForever) return false;

                        foreach (MediaObject media in m_MediaList)
                        {
                            if (media.RepeatBehavior >= 1 && media.IsAnimationPending)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                case 2:
                    return true;
                default:
                    return true;
            }
        }

        protected void OnTimelinesCompleted()
        {
            lock (m_MediaList)
            {
                // Cleared under the media-list lock to match the RunningChanged handler, which
                // writes the same flag.
                m_IsAnimationBegin = false;
            }

            // Media are paused only at run time and only when the clock's current event is
            // TransitionOut.
            if (!IsDesignMode && m_Clock.GraphicsEventType == GraphicsEventType.TransitionOut)
            {
                MediaObject[] medias = null;
                lock (m_MediaList)
                {
                    // Copied to an array under the lock and paused outside it, so Pause can run
                    // without holding the lock and the list cannot change during the loop.
                    medias = m_MediaList?.ToArray();
                }

                if (medias != null)
                {
                    foreach (MediaObject media in medias)
                    {
                        // A media object is paused if it, or the owner of its own composition, has
                        // a TransitionOut builder in this composition's storyboards; a null owner
                        // counts as no animations.
                        if (HasAnimations(media, GraphicsEventType.TransitionOut)
                            || HasAnimations(media.OwnerComposition.GetOwner(), GraphicsEventType.TransitionOut))
                        {
                            media.Pause(false);
                        }
                    }
                }
            }

            GraphicsLogging.WriteInfo(TimelineState.ToString(), "OnTimelinesCompleted");
            // Raised on the thread that called RenderObjects or ReplayStoryBoard-driven code, i.e.
            // usually the render thread.
            TimelinesCompletedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Set before the cleanup below so InitAudioObject, even if re-entered, will not create
            // an audio object on a disposed composition.
            disposed = true;
            // Removes both media handlers so disposed compositions no longer collect media.
            Messenger.Default.Unregister(this);

            if (disposing)
            {
                GraphicsClock clock = GetClock();
                if (clock != null)
                {
                    // Unsubscribes before disposing so the clock's final RunningChanged cannot
                    // call back into this disposed composition.
                    clock.RunningChanged -= GraphicsComposition_RunningChanged;
                    clock.Dispose();
                }

                m_MediaList.Clear();
                if (this.m_Audio != null)
                {
                    m_Audio.Dispose();
                    m_Audio = null;
                }
            }
        }

        private bool disposed = false;

        /// <summary>
        /// Get-or-create: a storyboard for an event/data-name pair that does not exist yet is
        /// created empty and appended, so callers never get null.
        /// </summary>
        public GraphicsStoryboard GetStoryboard(GraphicsEventType e, string dataName = "")
        {
            GraphicsStoryboard result = GetStoryboardNoCreate(e, dataName);
            if (result != null)
            {
                return result;
            }
            result = new GraphicsStoryboard(this);
            result.Type = e;
            result.DataName = dataName;
            AddStoryboard(result);
            return result;
        }

        private GraphicsStoryboard GetStoryboardNoCreate(GraphicsEventType e, string dataName = "")
        {
            GraphicsStoryboard[] storyboards = m_Storyboards;
            foreach (GraphicsStoryboard storyboard in storyboards)
            {
                // Matches on event type and an exact, case-sensitive DataName (binary compare).
                // The first match in array order wins, and a missing pair yields null without
                // creating anything.
                if (storyboard.Type == e & Operators.CompareString(storyboard.DataName, dataName, false) == 0)
                {
                    return storyboard;
                }
            }

            return null;
        }


        public void ClearAllStoryboards()
        {
            // Empties every storyboard's animations but keeps the storyboards themselves, so their
            // event/data-name slots remain.
            foreach (var board in m_Storyboards)
            {
                board.Animations?.Clear();
            }
        }
        public GraphicsStoryboard GetStoryboard(GraphicsEventItem i)
        {
            return GetStoryboard(i.EventType, i.DataName);
        }

        public GraphicsStoryboard[] GetAllStoryboards()
        {
            // Returns a copy so callers cannot rearrange the internal array.
            return m_Storyboards.ToArray();
        }

        /// <summary>
        /// Collects, for each event/data-name pair, clones of the builders that target the object.
        /// Storyboards sharing a key string merge into one new, detached storyboard, so editing the
        /// result leaves the composition untouched.
        /// </summary>
        public GraphicsPropertiesList GetAllAnimationBuildersForObject(GraphicsObject o)
        {
            var buildersList =  new GraphicsPropertiesList();

            Dictionary<string, GraphicsStoryboard> storyboardDict = new Dictionary<string, GraphicsStoryboard>();
            foreach (GraphicsStoryboard sourceStoryboard in this.m_Storyboards)
            {
                GraphicsAnimationBuilder[] animBuilders = sourceStoryboard.GetAnimationBuildersForObject(o.Name);
                if (animBuilders == null || animBuilders.Length == 0)
                {
                    continue;
                }
                GraphicsStoryboard storyboard = null;

                // The GraphicsEventItem string form is the grouping key, so two source storyboards
                // with equal type and data name add their clones to the same result storyboard.
                var key = new GraphicsEventItem(sourceStoryboard.Type, sourceStoryboard.DataName).ToString();
                if (!storyboardDict.ContainsKey(key))
                {
                    storyboard = new GraphicsStoryboard(this);
                    storyboard.DataName = sourceStoryboard.DataName;
                    storyboard.Type = sourceStoryboard.Type;

                    storyboardDict.Add(key, storyboard);
                }
                else
                {
                    storyboard = storyboardDict[key];
                }

                foreach (GraphicsAnimationBuilder builder in animBuilders)
                {
                    storyboard.Animations?.Add((GraphicsProperties)builder.Clone());
                }
            }

            foreach (var item in storyboardDict.Values)
            {
                buildersList.Add(item);
            }

            return buildersList;
        }
        /// <summary>
        /// Deletes every builder aimed at the object, then adds clones of the given storyboards'
        /// builders retargeted to the object's name, creating destination storyboards as needed. A
        /// list taken from another object therefore lands on this one.
        /// </summary>
        public void ReplaceAllAnimationBuildersForObject(GraphicsObject o , GraphicsPropertiesList l)
        {
            this.RemoveTransitions(o);
            for (int i = 0; i <= l.Count - 1; i++)
            {
                var storyboard = (GraphicsStoryboard)l[i];
                GraphicsEventItem key = new GraphicsEventItem(storyboard.Type, storyboard.DataName);
                var dest = GetStoryboard(key);
                var builders = storyboard.Animations;
                if (builders != null)
                {
                    for (int j = 0; j <= builders.Count - 1; j++)
                    {
                        var anim = (GraphicsAnimationBuilder)storyboard.Animations[j];
                        anim = (GraphicsAnimationBuilder)anim.Clone();
                        // Retargeting the clone is what lets builders captured for one object be
                        // applied to a different object.
                        anim.Object = o.Name;
                        dest.Animations.Add(anim);
                    }
                }
            }
        }

        public void UpdateReferences(string oldName, string newName)
        {
            foreach (GraphicsStoryboard storyboard in m_Storyboards)
            {
                if (!string.IsNullOrEmpty(storyboard.DataName))
                {
                    // The trailing dot limits renames to whole names: with oldName "Title",
                    // DataName "Title.Text" becomes "Heading.Text" for newName "Heading", while
                    // "Title2.Text" is left alone.
                    string prefix = oldName + ".";
                    if (storyboard.DataName.StartsWith(prefix))
                    {
                        storyboard.DataName = newName + "." + storyboard.DataName.Substring(prefix.Length);
                    }
                }

                for (int i = storyboard.Animations.Count - 1; i >= 0; i--)
                {
                    GraphicsAnimationBuilder builder = (GraphicsAnimationBuilder)storyboard.Animations[i];
                    // Builders are matched by exact, case-sensitive object name, the same rule
                    // GetStoryboardNoCreate uses for data names.
                    if (Operators.CompareString(builder.Object, oldName, false) == 0)
                    {
                        builder.Object = newName;
                    }
                }
            }
            GraphicsObject[] objs = GetAllObjects();
            if (objs == null)
            {
                return;
            }
            // Masks pointing at the renamed object are updated too, so renaming does not break
            // mask links.
            foreach (GraphicsObject o in objs)
            {
                GraphicsMask mask = o.Mask;
                if (mask != null && Operators.CompareString(mask.Object, oldName, false) == 0)
                {
                    mask.Object = newName;
                }
            }
        }
        protected void RemoveReferences(string name)
        {
            GraphicsObject[] objs = GetAllObjects();
            if (objs == null)
            {
                return;
            }
            foreach (GraphicsObject o in objs)
            {
                GraphicsMask mask = o.Mask;
                if (mask != null && Operators.CompareString(mask.Object, name, false) == 0)
                {
                    // Masks whose source object was removed are reset to an empty name instead of
                    // keeping a name that no longer exists.
                    mask.Object = "";
                }
            }
        }

        protected override void OnRemoved(GraphicsObject o)
        {
            if (o == null)
            {
                return;
            }
            // The name is captured before base.OnRemoved runs and is used to strip mask references
            // after the storyboard builders are removed.
            string name = o.Name;
            base.OnRemoved(o);
            RemoveTransitions(o);
            RemoveReferences(name);
        }

        private void AddStoryboard(GraphicsStoryboard t)
        {
            // Copy-on-write: a new array replaces the field in one assignment, so code iterating
            // an older snapshot is unaffected, at the cost of copying on each add.
            List<GraphicsStoryboard> newStoryboards = new List<GraphicsStoryboard>();
            if (m_Storyboards != null)
            {
                newStoryboards.AddRange(m_Storyboards);
            }
            newStoryboards.Add(t);
            m_Storyboards = newStoryboards.ToArray();
        }

        public override void ExportObjects(XmlNode c)
        {
            base.ExportObjects(c);
            if (m_Storyboards == null)
            {
                return;
            }
            List<string> names = new List<string>();
            IGraphicsData data = GetData();
            if (data != null)
            {
                names.AddRange(data.GetNames());
            }
            foreach (GraphicsStoryboard storyboard in m_Storyboards)
            {
                // Only storyboards with a real event type, at least one animation, and either no
                // data name or a data name the current data source still has are written.
                // Storyboards for vanished data fields are dropped on save.
                if (storyboard.Type != GraphicsEventType.None
                    && (string.IsNullOrEmpty(storyboard.DataName) || names.Contains(storyboard.DataName))
                    && storyboard.Animations.Count > 0)
                {
                    XmlNode xmlNode = storyboard.ToXML(c.OwnerDocument, GraphicsXMLFlags.None);
                    c.AppendChild(xmlNode);
                }
            }
        }
        internal void RemoveTransitions(GraphicsObject o)
        {
            string name = o.Name;
            foreach (GraphicsStoryboard storyboard in m_Storyboards)
            {
                // The builders are fetched into a separate array before removal, so the animation
                // list is not changed while that array is being enumerated.
                GraphicsAnimationBuilder[] anims = storyboard.GetAnimationBuildersForObject(name);
                foreach (GraphicsAnimationBuilder anim in anims)
                {
                    storyboard.Animations.Remove(anim);
                }
            }
        }
        public override void Clear()
        {
            base.Clear();
            // Queued timelines are finished and disposed before storyboards are, so nothing queued
            // keeps using a disposed storyboard.
            ClearPendingTimelines();
            if (m_Storyboards != null)
            {
                GraphicsStoryboard[] storyboards = m_Storyboards;
                for (int i = 0; i < storyboards.Length; i++)
                {
                    storyboards[i].Dispose();
                }
            }
            m_Storyboards = new GraphicsStoryboard[0];
            if (m_ContinuousTimeline != null)
            {
                m_ContinuousTimeline.Dispose();
                m_ContinuousTimeline = null;
            }
            if (m_Timeline != null)
            {
                m_Timeline.Dispose();
                m_Timeline = null;
            }
        }

        public void BuildTimeline(GraphicsEventType e, GraphicsTimeline t, string dataName = "")
        {
            var story = GetStoryboard(e, dataName);
            // Goes through GetStoryboard, so building for a pair with no storyboard adds an empty
            // one as a side effect.
            story?.Build(t);
        }

        public GraphicsEventItem[] GetEventItems()
        {
            List<GraphicsEventItem> itemList = new List<GraphicsEventItem>();
            // The fixed entries come first: None, TransitionIn, TransitionOut, the ten event
            // values 11 through 20 inclusive, then Continuous, DataChangeIn and DataChangeOut, 16
            // in all before any data-specific items.
            itemList.Add(new GraphicsEventItem(GraphicsEventType.None, ""));
            itemList.Add(new GraphicsEventItem(GraphicsEventType.TransitionIn, ""));
            itemList.Add(new GraphicsEventItem(GraphicsEventType.TransitionOut, ""));
            for (int e = 11; e <= 11 + 9; e++)
            {
                itemList.Add(new GraphicsEventItem((GraphicsEventType)e, ""));
            }
            itemList.Add(new GraphicsEventItem(GraphicsEventType.Continuous, ""));
            itemList.Add(new GraphicsEventItem(GraphicsEventType.DataChangeIn, ""));
            itemList.Add(new GraphicsEventItem(GraphicsEventType.DataChangeOut, ""));
            if (m_Data != null)
            {
                string[] names = m_Data.GetNames();
                foreach (string name in names)
                {
                    IGraphicsDataItem item = m_Data.GetItem(name);
                    // Each side is true only when that flag bit is clear (OR-ing in an absent bit
                    // changes the value). A data item gets its own DataChangeIn/Out pair only when
                    // neither Read nor Hidden is set, adding two items per such name.
                    if (item.Flags != (item.Flags | GraphicsDataFlags.Read) & item.Flags != (item.Flags | GraphicsDataFlags.Hidden))
                    {
                        itemList.Add(new GraphicsEventItem(GraphicsEventType.DataChangeIn, name));
                        itemList.Add(new GraphicsEventItem(GraphicsEventType.DataChangeOut, name));
                    }
                }
            }
            return itemList.ToArray();
        }

        /// <summary>
        /// Checks only the default storyboards (empty data name) of these five event types;
        /// numbered events and data-specific storyboards are not considered.
        /// </summary>
        public bool HasAnimations()
        {
            if (HasAnimations(GraphicsEventType.Continuous))
            {
                return true;
            }
            if (HasAnimations(GraphicsEventType.TransitionIn))
            {
                return true;
            }
            if (HasAnimations(GraphicsEventType.TransitionOut))
            {
                return true;
            }
            if (HasAnimations(GraphicsEventType.DataChangeIn))
            {
                return true;
            }
            if (HasAnimations(GraphicsEventType.DataChangeOut))
            {
                return true;
            }
            return false;
        }
        private bool HasAnimations(GraphicsObject o, GraphicsEventType et)
        {
            if (o == null)
            {
                return false;
            }
            GraphicsStoryboard[] storyboards = m_Storyboards;
            foreach (GraphicsStoryboard storyboard in storyboards)
            {
                // Only storyboards of the requested event type that have animations are
                // searched.
                if (storyboard.Type == et && storyboard.HasAnimations())
                {
                    GraphicsAnimationBuilder[] builders = storyboard.GetAnimationBuildersForObject(o.Name);
                    if (builders != null && builders.Length != 0)
                    {
                        // A storyboard counts only if none of the object's builders renders as
                        // "None" (case-insensitive); one such builder makes that storyboard count
                        // as no animation for the object.
                        if (!builders.Any((a) => string.Equals(a.ToString(), "None", StringComparison.OrdinalIgnoreCase)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool HasAnimations(GraphicsEventType et)
        {
            // Looks only at the default storyboard with an empty data name and never creates one.
            GraphicsStoryboard storyboard = GetStoryboardNoCreate(et, "");
            if (storyboard != null && storyboard.HasAnimations())
            {
                return true;
            }
            return false;
        }

        public bool HasAnimations(GraphicsEventType et, string[] dataNames)
        {
            // The default storyboard is checked first, then each data name; any storyboard with
            // animations makes the result true.
            if (HasAnimations(et))
            {
                return true;
            }
            foreach (string dataName in dataNames)
            {
                GraphicsStoryboard storyboard = GetStoryboardNoCreate(et, dataName);
                if (storyboard != null && storyboard.HasAnimations())
                {
                    return true;
                }
            }
            return false;
        }

        public LayerObject AddLayer()
        {
            LayerObject layer = new LayerObject(this);
            // Each new layer covers the whole composition from the origin, using the current
            // composition size.
            layer.Dimensions = new GraphicsVector(m_Size.Width, m_Size.Height, 0f);
            layer.Location = GraphicsVector.Zero;
            this.Add(layer, false);
            return layer;
        }

        public void RemoveLayer(LayerObject l)
        {
            this.Remove(l, false, false);
        }

        public bool IsTimelinePending(GraphicsEventType e)
        {
            // True when the current timeline of this type is Running or any queued timeline has
            // this type; a holding or stopped current one does not count.
            if (TimelineType == e & TimelineState == GraphicsTimelineState.Running)
            {
                return true;
            }
            lock (m_PendingTimelines)
            {
                foreach (GraphicsTimeline t in m_PendingTimelines)
                {
                    if (t.EventType == e)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        bool m_InitContinuous = false;
        private void InitContinuous(string dataName = "")
        {
            // One-shot guard: nothing in this class resets it, so the continuous timeline is built
            // only on the first call even if later calls pass a different data name.
            if (!m_InitContinuous)
            {
                m_InitContinuous = true;
                // Unlike BeginStoryboard, this path does not refuse Continuous outside design
                // mode, so it is how run-time playback gets its continuous animation.
                if (HasAnimations(GraphicsEventType.Continuous))
                {
                    GraphicsTimeline t = new GraphicsTimeline(m_Clock, GraphicsEventType.Continuous, false);
                    BuildTimeline(GraphicsEventType.Continuous, t, dataName);
                    if (GraphicsStoryboard.GetAnimationBuilderType(GraphicsEventType.Continuous) ==
                        GraphicsAnimationBuilderType.Continuous)
                    {
                        UpdateContinuousTimeline(t);
                    }
                }
            }
        }
        internal void ReplayStoryBoard()
        {
            // The queue is emptied and the current timeline finished first, so the replayed
            // timeline starts right away on the next render instead of waiting.
            ClearPendingTimelines();
            m_Timeline?.Finish();
            
            // A clock with no event recorded replays TransitionIn; otherwise it replays the event
            // and data name last recorded on the clock.
            if (m_Clock.GraphicsEventType == GraphicsEventType.None)
            {
                this.BeginStoryboard(GraphicsEventType.TransitionIn, m_Clock.DataName);
                this.InitContinuous(m_Clock.DataName);
            }
            else
            {
                this.BeginStoryboard(m_Clock.GraphicsEventType, m_Clock.DataName);
                this.InitContinuous(m_Clock.DataName);
            }
        }
        internal void PlayStoryBoard()
        {
            // Starts only when TransitionIn animations exist and the clock was set to
            // TransitionIn. A current timeline that is running or holding is left alone, so
            // repeated calls do not queue duplicates.
            if (HasAnimations(GraphicsEventType.TransitionIn)
                    && m_Clock.GraphicsEventType == GraphicsEventType.TransitionIn)
            {
                if (m_Timeline != null && m_Timeline.State == GraphicsTimelineState.Stopped)
                {

                    this.BeginStoryboard(GraphicsEventType.TransitionIn, m_Clock.DataName);
                    this.InitContinuous(m_Clock.DataName);
                }
                else if (m_Timeline == null)
                {
                    this.BeginStoryboard(GraphicsEventType.TransitionIn, m_Clock.DataName);
                    this.InitContinuous(m_Clock.DataName);
                }
            }
        }
        internal void ClearHodingStoryBoard()
        {
            // Only a holding timeline is finished, together with everything queued; running or
            // stopped states are left untouched.
            if (TimelineState == GraphicsTimelineState.Holding)
            {
                ClearPendingTimelines();
                m_Timeline?.Finish();
            }
        }

        public GraphicsTimeline BeginStoryboard(GraphicsEventItem e, bool ignoreForever = false)
        {
            if (e == null)
            {
                return null;
            }
            // The event and data name are always recorded on the clock, even when nothing is
            // started, so ReplayStoryBoard and PlayStoryBoard can use them later.
            m_Clock.GraphicsEventType = e.EventType;
            m_Clock.DataName = e.DataName;
            // Outside design mode the call only records the event and returns null; run-time
            // playback starts later through the Replay/Play methods.
            if (!IsDesignMode)
            {
                return null;
            }
            return BeginStoryboard(e.EventType, e.DataName, ignoreForever);
        }
        public GraphicsTimeline BeginStoryboard(GraphicsEventType e, string dataName = "", bool ignoreForever = false)
        {
            // Outside design mode Continuous storyboards are not started here; InitContinuous
            // starts them instead.
            if (!IsDesignMode && e == GraphicsEventType.Continuous)
            {
                return null;
            }
            GraphicsTimeline t = new GraphicsTimeline(m_Clock, e, ignoreForever);
            BuildTimeline(e, t, dataName);
           
            // The event type's builder type decides the route: Continuous-type timelines start
            // immediately in their own slot, all others wait in the queue for RenderObjects.
            if (GraphicsStoryboard.GetAnimationBuilderType(e) == GraphicsAnimationBuilderType.Continuous)
            {
                UpdateContinuousTimeline(t);
            }
            else
            {
                QueueTimeline(t);
            }
            return t;
        }

        public GraphicsTimeline BeginStoryboard(GraphicsEventType e, string[] dataFields)
        {
            // The default storyboard and each non-empty data field's storyboard are merged into
            // one timeline, which is always queued, even for a Continuous-type event, and
            // regardless of design mode.
            GraphicsTimeline t = new GraphicsTimeline(m_Clock, e, false);
            BuildTimeline(e, t, "");
            foreach (string dataField in dataFields)
            {
                if (!string.IsNullOrEmpty(dataField))
                {
                    BuildTimeline(e, t, dataField);
                }
            }
            QueueTimeline(t);
            return t;
        }

        protected override void AddObject(GraphicsProperties o)
        {
            base.AddObject(o);
            // Storyboards arriving through object import are added to the storyboard array as
            // well, which is how loaded documents get their storyboards.
            GraphicsStoryboard storyboard = o as GraphicsStoryboard;
            if (storyboard != null)
            {
                AddStoryboard(storyboard);
            }
        }

        private void UpdateContinuousTimeline(GraphicsTimeline t)
        {
            // The continuous timeline restarts with the clock and begins at once, bypassing the
            // queue; the previous one is disposed after the new one has begun.
            t.RestartOnClock = true;
            t.Begin();
            if (m_ContinuousTimeline != null)
            {
                m_ContinuousTimeline.Dispose();
            }
            m_ContinuousTimeline = t;
        }

        public void UpdateContinuousTimeline()
        {
            // Outside design mode BeginStoryboard refuses Continuous, so this call has no effect
            // at run time.
            BeginStoryboard(GraphicsEventType.Continuous, "");
        }

        private void QueueTimeline(GraphicsTimeline t)
        {
            lock (m_PendingTimelines)
            {
                // With the clock stopped, anything already waiting is discarded, e.g. queuing
                // TransitionOut onto a queued TransitionIn leaves only TransitionOut. The nested
                // lock in ClearPendingTimelines is fine because C# locks are reentrant.
                if (!m_Clock.Running)
                {
                    ClearPendingTimelines();
                }
                m_PendingTimelines.Enqueue(t);
            }
        }
        public override GraphicsClock GetClock()
        {
            return m_Clock;
        }
        private void ClearPendingTimelines()
        {
            lock (m_PendingTimelines)
            {
                foreach (GraphicsTimeline t in m_PendingTimelines)
                {
                    // Each discarded timeline is finished before disposal so it does not stay
                    // half-applied.
                    t.Finish();
                    t.Dispose();
                }
                m_PendingTimelines.Clear();
            }
        }

        public void EndStoryboard(bool clearPending = true)
        {
            lock (m_PendingTimelines)
            {
                // With clearPending true the playing flag is reset and the queue emptied. The
                // current timeline is then finished only in design mode; at run time it keeps
                // going.
                if (clearPending)
                {
                    m_IsAnimationBegin = false;
                    ClearPendingTimelines();
                }
                if (IsDesignMode)
                {
                    if (m_Timeline != null)
                    {
                        m_Timeline.Finish2();
                    }
                }
                else if (clearPending == false)
                {
                    if (m_Timeline != null)
                    {
                        m_Timeline.Finish2();
                    }
                }
            }
        }

        public GraphicsDocumentXML ToDocument()
        {
            XmlDocument doc = new XmlDocument();
            // Serializes the whole composition into a fresh XmlDocument whose root is this
            // composition's element.
            XmlNode n = ToXML(doc, GraphicsXMLFlags.None);
            doc.AppendChild(n);
            return new GraphicsDocumentXML(doc);
        }

        public GraphicsDocumentZip ToZip(bool generalize)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode n = ToXML(doc, GraphicsXMLFlags.None);
            doc.AppendChild(n);
            return new GraphicsDocumentZip(doc, m_Device.BitmapCache, generalize);
        }

        public void LoadDocument(GraphicsDocumentXML x)
        {
            // Begin/EndObjectsUpdating bracket the whole load, and the finally block makes sure
            // updating ends even if parsing throws.
            m_Device.GetUserInterface().BeginObjectsUpdating();
            try
            {
                // Stops and clears everything first so old storyboards, timelines and objects do
                // not mix with the loaded ones.
                this.EndStoryboard(true);
                this.Clear();
                XmlNode comp = x.CompositionElement;
                // The composition's own properties are read before its children are imported.
                this.FromXML(comp, null, null);
                this.ImportObjects(comp);
                // A path starting with "//" searches the whole document, not just the composition
                // element, for Video elements under any Layer.
                var videos = x.CompositionElement.SelectNodes("//Layer//Video");
                foreach (XmlNode video in videos)
                {
                    var mutedProp = video.Attributes["IsMuted"];
                    // A video counts as audible when its IsMuted attribute is missing or equals
                    // "False" in any case; the first such video sets IsHasAudio and ends the scan.
                    if (mutedProp == null //Old version
                        || string.Equals(mutedProp.Value, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                    {
                        IsHasAudio = true;
                        break;
                    }
                }
            }
            finally
            {
                m_Device.GetUserInterface().EndObjectsUpdating();
            }
        }

        public void CreateNew()
        {
            // Leaves the composition empty; the document constructor adds the first layer
            // afterwards.
            EndStoryboard(true);
            Clear();
        }

        public delegate void TimelinesCompletedEventHandler(object sender, EventArgs e);

    }
}
