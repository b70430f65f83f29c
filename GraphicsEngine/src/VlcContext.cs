/*
 * Holds process-wide helpers for media playback. Init records the library folder next to the
 * running assembly, captures the caller's synchronization context and initialises the media player
 * wrapper once. Invoke and BeginInvoke run actions on that captured context, either waiting or
 * queued. The other methods run ffmpeg as a child process and read its diagnostic text from
 * standard error. From that text they get a file's duration or frame size, or they write its first
 * frame to an image. Each reports failure through an out flag rather than throwing.
 */
using NortaRix.MediaPlayer;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace GraphicsEngine
{
    public static class VlcContext
    {
        /// <summary>
        /// Guards Init so later calls do nothing, even when the first call found no library folder.
        /// </summary>
        private static bool _isInit = false;
        public static string VlcLibDirectory { get; private set; }
        public static string[] GlobalArgs { get; private set; }
        public static DirectoryInfo VlcLibDirectoryInfo { get; private set; }
        /// <summary>
        /// Captured by Init. If Init ran on a thread without a synchronization context, Invoke and
        /// BeginInvoke do nothing.
        /// </summary>
        private static SynchronizationContext ThreadContext; //创建UI线程同步上下文对象

        /// <summary>
        /// Arguments are only stored in GlobalArgs. The folder is "bin" beside the executing
        /// assembly. When it is missing the paths are still set but the wrapper is not initialised.
        /// </summary>
        public static void Init(params string[] globalArgs)
        {
            if(_isInit)
            {
                return;
            }
            _isInit = true;
            string libDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "bin");
            VlcLibDirectory = libDir;
            VlcLibDirectoryInfo = new DirectoryInfo(VlcLibDirectory);
            GlobalArgs = globalArgs;
            // Current is null on threads without a context, such as a plain thread-pool thread.
            ThreadContext = SynchronizationContext.Current;
            if(!Directory.Exists(libDir))
            {
                return;
            }
            //initialize Im.MediaPlayer wrapper, this needs to be called prior wrapper usage
            NortaRix.MediaPlayer.MediaPlayer.Init();
        }


        public static void Invoke(Action action)
        {
            if(action is null)
            {
                return;
            }
            // Send blocks the caller until the action has run on the captured thread. The state is
            // a plain object, so args as object[] is null and DynamicInvoke calls the
            // parameterless Action with no arguments. Exceptions from the action or from Send are
            // swallowed.
            if(ThreadContext is not null)
            {
                try
                {
                    object state = new object();
                    ThreadContext.Send(new SendOrPostCallback(args =>
                    {
                        try
                        {
                            action.DynamicInvoke(args as object[]);
                        }
                        catch
                        { 

                        }
                    }), state);
                }
                catch(Exception exc)
                { 
                
                }
            }
        }

        public static void BeginInvoke(Action action)
        {
            if(action is null)
            {
                return;
            }
            // Same as Invoke, but Post queues the action and returns at once, so it may run after
            // this method returns.
            if(ThreadContext is not null)
            {
                try
                {
                    object state = new object();
                    ThreadContext.Post(new SendOrPostCallback(args =>
                    {
                        try
                        {
                            action.DynamicInvoke(args as object[]);
                        }
                        catch
                        {

                        }
                    }), state);
                }
                catch(Exception exc)
                {
                }
            }
        }

        /// <summary>
        /// bin/ffmpeg.exe where it is there; elsewhere (Linux) the ffmpeg program on the PATH.
        /// </summary>
        private static string FFmpegPath => File.Exists(Path.Combine(VlcLibDirectory, "ffmpeg.exe")) ? Path.Combine(VlcLibDirectory, "ffmpeg.exe") : "ffmpeg";

        /// <summary>
        /// Quotes one argument by the Windows command-line rules. Backslashes before a quote are
        /// doubled and the quote is escaped, and trailing backslashes are doubled so they don't
        /// escape the closing quote. For example a\"b becomes "a\\\"b", C:\dir\ becomes "C:\dir\\",
        /// and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// ffmpeg given only an input prints that input's details, including a "Duration:
        /// hh:mm:ss.ff" line, to standard error. The eight characters after "Duration: " are
        /// parsed, so "00:01:23.45" yields 1 minute 23 seconds with the fraction dropped. A failed
        /// start or parse sets isHasError and returns TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetMediaLength(string fileName, out bool isHasError)
        {
            isHasError = false;
            using(Process p = new Process())
            {

                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.ErrorDialog = false;
                    p.StartInfo.RedirectStandardError = true;//从不同的流读取输出
                    p.StartInfo.CreateNoWindow = true;//不启用shell启动进程
                    p.StartInfo.FileName = FFmpegPath;
                    p.StartInfo.Arguments = " -i " + QuoteArgument(fileName);
                    p.Start();
                    StreamReader inf = p.StandardError;

                    // Waits at most one second; ReadToEnd then reads until ffmpeg closes standard
                    // error.
                    p.WaitForExit(1000);
                    string str = inf.ReadToEnd();
                    
                    str = str.Substring(str.IndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);
                    return TimeSpan.Parse(str);
                }
                catch(Exception e)
                {
                    isHasError = true;
                    return TimeSpan.Zero;
                }
            }
        }

        public static bool SaveVideoFirstFrameAsImage(string fileName, string output, out bool isHasError)
        {
            isHasError = false;
            using(Process p = new Process())
            {
                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.ErrorDialog = false;
                    p.StartInfo.RedirectStandardError = true;//从不同的流读取输出
                    p.StartInfo.CreateNoWindow = true;//不启用shell启动进程
                    p.StartInfo.FileName = FFmpegPath;
                    // -y overwrites an existing output, select=eq(n\,0) keeps frame number 0, and
                    // -vframes 1 writes a single frame. The comma is backslash-escaped for the
                    // filter parser.
                    string cmd = " -y -i " + QuoteArgument(fileName) + " -vf \"select=eq(n\\,0)\" -vframes 1 " + QuoteArgument(output);
                    p.StartInfo.Arguments = cmd;
                    p.Start();
                    StreamReader inf = p.StandardError;

                    p.WaitForExit(1000);
                    string str = inf.ReadToEnd();
                    // Success is judged only by the output file existing afterwards.
                    return File.Exists(output);
                }
                catch(Exception e)
                {
                    isHasError = true;
                    return false;
                }
            }
        }

        public static GraphicsSize GetMediaSize(string fileName, out bool isHasError)
        {
            isHasError = false;
            using(Process p = new Process())
            {

                try
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.ErrorDialog = false;
                    p.StartInfo.RedirectStandardError = true;//从不同的流读取输出
                    p.StartInfo.CreateNoWindow = true;//不启用shell启动进程
                    p.StartInfo.FileName = FFmpegPath;
                    p.StartInfo.Arguments = " -i " + QuoteArgument(fileName);
                    p.Start();
                    StreamReader inf =  p.StandardError;

                    p.WaitForExit(1000);
                    string str = inf.ReadToEnd();


                    //正则表达式: \d+x\d+，用来匹配宽高比：640x360
                    Regex reg = new Regex(@"(\d+)x(\d+)");
                    // Takes the first WxH match in the output with both parts above zero. For
                    // example "Video: h264, 640x360" gives 640x360, while a match like 0x1 is
                    // skipped because its width is 0.
                    var matches = reg.Matches(str);
                    foreach(Match m in matches)
                    {
                        string[] outs = m.Value.Split('x');
                        if(outs.Length == 2 && int.TryParse(outs[0], out int w) && int.TryParse(outs[1], out int h))
                        {
                            if(w > 0 && h > 0)
                            {
                                return new GraphicsSize(w, h);
                            }
                        }

                    }

                    // With no usable match, the throw lands in the catch below, which sets
                    // isHasError and returns 0x0.
                    throw new Exception("not found size");
                }
                catch(Exception e)
                {
                    isHasError = true;
                    return new GraphicsSize(0, 0);
                }
            }
        }
    }
}
