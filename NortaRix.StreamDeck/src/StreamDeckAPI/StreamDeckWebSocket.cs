/*
 * Connects to a local WebSocket as a Stream Deck plugin client and turns its JSON messages into
 * button events. Start must run first: it reads the port, UUID, registration event name and
 * process id from a comma-separated file, then opens the socket, and onOpend sends the
 * registration message using that session. Incoming willAppear messages add or refresh a
 * RegisterContext in the session's list and raise ButtonRegistered, while keyDown and keyUp raise
 * events only for contexts already in that list. SetImage looks up the same list to address
 * outgoing setImage messages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NortaRix.WebSocket;
using System.Collections.Generic;
using System.IO;
using System;
using System.Diagnostics;


namespace NortaRix.StreamDeckAPI
{
    public class StreamDeckWebSocket : BaseWebSocket
    {
        /// <summary>
        /// Process name that the process id read from the info file must match, or
        /// GetRegisterSession throws.
        /// </summary>
        public const string PLUGIN_NAME = "NortaRixStreamDeck";

        /// <summary>
        /// Set by Start; while it is null, SetImage, onOpend and the willAppear and key handlers do
        /// nothing.
        /// </summary>
        private RegisterSession Session { get; set; }

        /// <summary>
        /// Raised with the matching stored button; never raised for unknown key contexts or for
        /// messages that fail to parse.
        /// </summary>
        public event EventHandler<StreamDeckEventArgs> EventReceivedEvent;

        public StreamDeckWebSocket() : base(ClientType.UWP_StreamDeck, -1)
        {

        }

        public void Start()
        {
            // The session is read before base.Start so onOpend can find the UUID and event name;
            // any exception from reading the file propagates and the socket is not started.
            Session = GetRegisterSession();
            var url = string.Format("ws://localhost:{0}", Session.Port);
            base.Start(url);
        }

        /// <summary>
        /// Expects the file text as port,uuid,event,pid; for example "12345,u1,e1,678" gives Port
        /// 12345, UUID u1, RegisterEvent e1 and PID 678.
        /// </summary>
        private RegisterSession GetRegisterSession()
        {
            var session = new RegisterSession();

            var file = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "nortarix", "streamdeckinfo.txt");
            if (!File.Exists(file))
                throw new FileNotFoundException(file);

            var fields = File.ReadAllText(file).Split(',');
            if (fields.Length == 0 || !int.TryParse(fields[0], out session.Port))
                throw new ArgumentException("invalid port");

            // A pid is required, so text with fewer than four fields throws here.
            if (fields.Length <= 3 || !int.TryParse(fields[3], out session.PID))
                throw new ArgumentException("invalid pid");

            // GetProcessById itself throws ArgumentException when no process has that id, so that
            // case also ends Start with an exception.
            if (Process.GetProcessById(session.PID).ProcessName != PLUGIN_NAME)
                throw new ArgumentException("invalid process");

            if (fields.Length > 1)
                session.UUID = fields[1];

            if (fields.Length > 2)
                session.RegisterEvent = fields[2];

            return session;
        }


        /// <summary>
        /// Empty messages, messages without a brace and any exception during parsing or dispatch
        /// are dropped silently, so a missing device field or non-object JSON raises no event.
        /// </summary>
        protected override void onMessageReceived(string msg)
        {

            if (string.IsNullOrEmpty(msg))
                return;
            if (msg.Contains("{"))
            {
                try
                {
                    var json = JsonConvert.DeserializeObject(msg) as JObject;
                    if (json["event"] != null)
                    {
                        var evt = json["event"].ToString();
                        switch (evt)
                        {
                            case "willAppear":
                                if (json["context"] != null)
                                {
                                    var ctx = json["context"].ToString();
                                    var dev = json["device"].ToString();                                   
                                    int row = 0, col = 0;
                                    // Missing or non-numeric coordinates end handling with no
                                    // registration and no event; for example row "2" with column
                                    // "x" stops at the column check.
                                    var rowText = json.SelectToken("payload.coordinates.row")?.ToString() ?? "";
                                    if (!int.TryParse(rowText, out row))
                                        break;
                                    if (!int.TryParse(json.SelectToken("payload.coordinates.column")?.ToString() ?? "", out col))
                                        break;

                                    var session = Session;
                                    if (session == null)
                                        break;

                                    // A context that is already known keeps its first row and
                                    // column; only its context and device are rewritten, and
                                    // ButtonRegistered is raised again for it.
                                    var entry = session.GetContext(ctx);
                                    if(entry != null)
                                    {
                                        entry.Button.Context = ctx;
                                        entry.Button.Device = dev;                                        
                                    }
                                    else
                                    {
                                        // New contexts are appended, so GetContext's in-order
                                        // search returns the earliest match.
                                        entry = new RegisterContext(dev, ctx, row, col);
                                        session.Contexts.Add(entry);
                                    }

                                    EventReceivedEvent?.Invoke(this, new StreamDeckEventArgs(StreamDeckEvent.ButtonRegistered, entry.Button));
                                }
                                break;
                            case "keyDown":
                            case "keyUp":                               
                                if(json["context"] != null)
                                {                                   
                                    var ctx = json["context"].ToString();
                                    var dev = json["device"].ToString();
                                    // Both key events share this path; only the event kind passed
                                    // to the handler differs.
                                    bool isUp = evt == "keyUp";
                                    var session = Session;
                                    if (session != null)
                                    {
                                        // Key presses for contexts never announced by willAppear
                                        // are ignored.
                                        var entry = session.GetContext(ctx);
                                        if (entry != null)
                                        {
                                            EventReceivedEvent?.Invoke(this, new StreamDeckEventArgs(isUp ? StreamDeckEvent.KeyUp : StreamDeckEvent.KeyDown, entry.Button));
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Does nothing before Start or for an unknown context; null data sends setImage without an
        /// image field.
        /// </summary>
        public void SetImage(string context, string mimeType, byte[] data)
        {
            var session = Session;
            if (session == null)
                return;
            var entry = session.GetContext(context);
            if(entry != null)
            {
                string msg;
                if(data != null)
                {
                    // Builds a data URL; for example mimeType image/png and bytes 0x01 0x02 give
                    // data:image/png;base64,AQI=.
                    var img = "data:" + mimeType + ";base64," + Convert.ToBase64String(data);
                    msg = "{\"event\":\"setImage\",\"context\":\"" + entry.Button.Context + "\",\"payload\":{\"image\":\"" + img + "\",\"target\": 1}}";
                }
                else
                {
                    msg = "{\"event\":\"setImage\",\"context\":\"" + entry.Button.Context + "\",\"payload\":{\"target\": 1}}";
                }
                Send(msg);
            }
        }   
        
        /// <summary>
        /// Called by the base class when the connection opens; it sends
        /// {"event":RegisterEvent,"uuid":UUID}, and serialization or send failures are only traced.
        /// </summary>
        protected override void onOpend()
        {
            var session = Session;
            if (session != null)
            {
                try
                {
                    var register = new Dictionary<string, object>();
                    register["event"] = session.RegisterEvent;
                    register["uuid"] = session.UUID;

                    var msg = JsonConvert.SerializeObject(register);
                    Send(msg);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Left empty; nothing extra happens when the base class starts.
        /// </summary>
        protected override void onStart()
        {
            
        }

        /// <summary>
        /// Left empty; nothing extra happens when the base class stops.
        /// </summary>
        protected override void onStop()
        {
            
        }

        /// <summary>
        /// Holds what GetRegisterSession read from the info file plus every button context seen
        /// since Start.
        /// </summary>
        class RegisterSession
        {
            public int PID;
            public int Port;
            public string UUID;
            public string RegisterEvent;

            /// <summary>
            /// Entries are only added, never removed here; calling Start again replaces the whole
            /// session.
            /// </summary>
            public List<RegisterContext> Contexts;

            public RegisterSession()
            {
                Contexts = new List<RegisterContext>();
            }

            /// <summary>
            /// In-order search by exact, case-sensitive context string; returns null when nothing
            /// matches.
            /// </summary>
            public RegisterContext GetContext(string ctx)
            {
                foreach (var c in Contexts)
                {
                    if (c.Button.Context == ctx)
                        return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Wraps the single button object that events and SetImage share, so changes made on
        /// willAppear are seen by later events.
        /// </summary>
        class RegisterContext
        {
            public StreamDeckButton Button;

            public RegisterContext(string dev, string ctx, int row, int col)
            {
                Button = new StreamDeckButton()
                {
                    Device = dev,
                    Row = row,
                    Column = col,
                    Context = ctx,
                };
            }
        }
    }
}
