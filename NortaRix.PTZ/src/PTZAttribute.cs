/*
 * Attribute metadata for a PTZ implementation: identifier, name, connection type, which axes and
 * preview it supports, and its class type.
 */
using System;

namespace NortaRix.PTZ
{
    public class PTZAttribute : Attribute
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public PTZConnectionType ConnectionType { get; set; }
        public string ConnectionTypeTip { get; set; } = "";
        public bool SupportZoom { get; set; }
        public bool SupportPan { get; set; }
        public bool SupportTilt { get; set; }
        public bool SupportFocus { get; set; }
        public bool SupportPreview { get; set; }

        public Type PTZClassType { get; set; }
        /// <summary>
        /// Sets only name, ID and connection type; support flags stay false and PTZClassType null
        /// unless given as named arguments.
        /// </summary>
        public PTZAttribute(PTZConnectionType type,string id, string name)
        {
            Name = name;
            ID = id;
            ConnectionType = type;
        }
    }

    
}
