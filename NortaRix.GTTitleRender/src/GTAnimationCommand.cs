/*
 * Defines an animation command (an event type plus a display name), a comparer that orders such
 * commands, and an animation property record that ties an element name and a string-to-string
 * property map to a property type. The comparer puts GET_PROPERTY commands first, then SHOW
 * commands, then the other command ids.
 */
using GraphicsEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NortaRix.GTTitleRender
{
    public class GTAnimationCommand
    {
        public GraphicsEventType commandId { get; set; }
        public string friendlyName { get; set; }
    }

    public class GTAnimationCommandComparetor : IComparer<GTAnimationCommand>
    {
        public int Compare(GTAnimationCommand? l, GTAnimationCommand? r)
        {
            // GET_PROPERTY always sorts first and SHOW sorts before anything but
            // GET_PROPERTY; commands with the same id compare as equal.
            if (l.commandId == r.commandId)
            {
                return 0;
            }
            // The equal-id case has already returned, so when l is GET_PROPERTY, r is some other
            // id.
            if (l.commandId == GraphicsEventType.GET_PROPERTY ||
                (l.commandId == GraphicsEventType.SHOW && r.commandId != GraphicsEventType.GET_PROPERTY))
            {
                return -1;
            }
            if (r.commandId == GraphicsEventType.GET_PROPERTY ||
                (r.commandId == GraphicsEventType.SHOW && l.commandId != GraphicsEventType.GET_PROPERTY))
            {
                return 1;
            }

            // Execution reaches here only when neither id is GET_PROPERTY or SHOW, so the enum's
            // own order decides.
            return l.commandId.CompareTo(r.commandId);
        }
    }
    public class GTAnimationProperty
    {
        public string element { get; set; }
        public Dictionary<string, string> properties { get; set; }
        public GTAnimationPropertyType type { get; set; }
    }
}
