/*
 * Entry point for the WebView2 helper process. It sets up logging and exception logging and adds
 * an assembly resolver, then reads positional arguments to connect back to its host. The arguments
 * are the pipe name, two values passed to NortaRixWebView2Helper.Init in reverse order, an
 * optional owner window handle, and an optional host process id whose exit kills this process. It
 * then creates one BrowserOperationImpl shared by the RPC client and Form1, starts the client, and
 * runs the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using VZUtils;
using NortaRix.Log.Serilog;
using NortaRix.Process.Watcher;
using NortaRix.WebView.RPC;

namespace NortaRix.WebView.WV2.Process
{
    /// <summary>
    /// Wraps a raw window handle as an IWin32Window so ShowDialog can take a handle received on the
    /// command line as its owner.
    /// </summary>
    public class FormHandle : IWin32Window
    {
        IntPtr _handle;
        public IntPtr Handle => _handle;
        public FormHandle(IntPtr handle)
        {
            _handle = handle;
        }
    }

    static class Program
    {
        public static WV2RPCClient client;
        public static BrowserOperationImpl operImpl;
        private static global::Serilog.ILogger logger => SLog.Logger;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SLog.Initizlize("webview", "wv2");
            // CatchException sends UI-thread exceptions to Application.ThreadException instead of
            // the default dialog, and here they are only logged.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionEventHandler(UIThreadException); // Add the event handler for handling UI thread exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);// Add the event handler for handling non-UI thread exceptions to the event.
            AppDomain.CurrentDomain.AssemblyResolve += Resolver;
            Startup(args);
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.Error(e.ExceptionObject.ToString(), "UnhandledException");
        }

        private static void UIThreadException(object sender, ThreadExceptionEventArgs e)
        {
            logger.Error(e.Exception.ToString(), "UIThreadException");
        }

        static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            // Looks for the file name derived by ReflectionUtil, first under ..\jsonrpc and then
            // under the parent of the application folder. Returning null lets the runtime report
            // the load failure.
            string name = ReflectionUtil.GetDllNameFromAssemblyName(args.Name);
            DirectoryInfo dic = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "..\\jsonrpc"));
            DirectoryInfo parent = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "..\\"));
            var ass = FindFromFolder(dic, name) ?? FindFromFolder(parent, name);
            if (ass != null)
            {
                return ass;
            }
            return null;
        }

        private static void Log(string msg)
        {
            logger.Information($"[NortaRix.WebView.WV2.Process] {msg}");
        }

        private static Assembly FindFromFolder(DirectoryInfo folder, string dllShortName)
        {
            Log($"FindFromFolder folder:{folder.FullName}");
            if (folder.Exists)
            {
                // Searches the whole folder tree and loads the first match with Assembly.LoadFile.
                var fs = folder.EnumerateFiles(dllShortName, SearchOption.AllDirectories);
                if (fs != null && fs.Count() > 0)
                {
                    string fullPath = fs.First().FullName;
                    Log($"FindFromFolder fullPath:{fullPath}");
                    if (!File.Exists(fullPath))
                    {
                        return null;
                    }
                    return Assembly.LoadFile(fullPath);
                }
            }
            return null;
        }

        /// <summary>
        /// NoInlining keeps this method a separate JIT unit, so the assemblies its body needs are
        /// requested only when it is called, after Main has attached Resolver.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Startup(string[] args)
        {
            Log($"Startup {String.Join(" ", args)}");
            // With no arguments the process returns and ends without a window.
            if (args.Length < 1)
            {
                return;
            }
            IntPtr? hWnd = null;
            string pipeName = args[0];
            // Index 3 is the owner window handle as a number and is used only when there are more
            // than three arguments.
            if (args.Length > 3)
            {
                hWnd = new IntPtr(args[3].ToInt());
            }
            // When index 4 parses as a process id, a background watch kills this process once that
            // process exits.
            if (args.Length > 4)
            {
                if (int.TryParse(args[4], out int pid))
                {
                    var processWatcher = new ProcessWatcher(pid);
                    processWatcher.WaitProcessExitAsync(() => {
                        var p = System.Diagnostics.Process.GetCurrentProcess();
                        if (p != null)
                        {
                            Log($"Kill self");
                            try
                            {
                                p.Kill();
                            }
                            catch { }
                        }
                    });
                }
            }
            // Requires at least three arguments; Init receives args[2] first and args[1] second.
            new NortaRixWebView2Helper().Init(args[2], args[1]);
            Log(String.Join(" ",args));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Log("BrowserOperationImpl.ctor begin");
            // Created without a WebView. Form1 fills in WV and Form later, and the same instance
            // is given to the RPC client so host requests reach it.
            operImpl = new BrowserOperationImpl(null);
            Log("BrowserOperationImpl.ctor end");
            Log("WV2RPCClient.ctor begin");
            client = new WV2RPCClient(pipeName, operImpl);
            Log("WV2RPCClient.ctor end");
            // Started before the form exists, so InitAsync can obtain the proxy from this client
            // on Load.
            client.Start();
            Log("WV2RPCClient start ok");
            var form = new Form1(client, operImpl);
            form.Visible = false;
            // With a non-zero owner handle the form runs as a modal dialog owned by that window;
            // otherwise Application.Run drives the message loop.
            if (hWnd != null && hWnd.Value != IntPtr.Zero)
            {
                form.ShowDialog(new FormHandle(hWnd.Value));
            }
            else
                Application.Run(form);
        }
    }
}
