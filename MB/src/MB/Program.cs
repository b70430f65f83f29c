/*
 * Starts one embedded-browser dialog chosen by the command line and returns its outcome as the
 * process exit code. Main first checks that the shared libraries can be found and hooks assembly
 * resolution. Startup then parses the arguments into the static launchArgs and dispatches on the
 * dialog id. Each Show* method builds a MiniblinkForm through CreateMBForm, wires page callbacks,
 * and sends results to the receiver window handle as JSON. Most dialogs close with OK once the
 * page reports a result; anything other than OK becomes an error code.
 */
using CommandLine;
using Miniblink;
using NortaRix;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using VZUtils;
using WindowStartup;
using static MB.Program;

namespace MB
{
    internal static class Program
    {
        /// <summary>
        /// Parsed command-line options, filled in by Startup's parser callback. Almost every dialog
        /// and callback reads it (user id, icon path, proxy file, receiver), so it must be set
        /// before any form is created. It is still null on Main's missing-library path.
        /// </summary>
        static LaunchArgs? launchArgs = null;
        [STAThread]
        static int Main(string[] args)
        {
            // A launching process may start this one in another working directory. Pinning it to
            // the executable's folder makes relative paths resolve there. A failure is only
            // traced, and start-up carries on.
            try
            {
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"set work directory error{ex.Message}");
            }
            // The shared libraries live beside this executable (the runtime looks there first) or
            // one folder above it. The check runs before any type from them is touched, so a
            // missing file gives a readable message box instead of a load exception.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..\\", "VZUtils.dll");
            // Start-up continues if the library is found in either place. The message box shows
            // the parent-folder path, which is what the resolve handler below probes.
            if (!File.Exists(path) && !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VZUtils.dll")))
            {
                MessageBox.Show($"找不到文件{path}\r\n当前目录：{AppDomain.CurrentDomain.BaseDirectory}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // launchArgs is still null here because parsing has not happened yet, so the
                // conversion gets no options object.
                return (int)StartupErrorType.DllNotFoundError.ConvDialogResult(launchArgs);
            }

            // The handler must be in place before Startup runs, because Startup is the first
            // method whose code touches types from the shared libraries.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            return Startup(args);
        }

        /// <summary>
        /// Keeping Startup out of line means its references to types in the shared libraries are
        /// bound only when Startup itself is compiled. By then Main has already registered the
        /// AssemblyResolve handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Startup(string[] args)
        {
            // Points the JSON helper at the JSON library one folder above the executable, the same
            // parent folder the resolve handler probes.
            JsonUtil.DllPath = AppDomain.CurrentDomain.BaseDirectory + "..\\Newtonsoft.Json.dll";
            StartupErrorType err = StartupErrorType.OK;
            // WithParsed stores the options and WithNotParsed flags ArgsError. Exactly one of them
            // runs, so err and launchArgs together describe the outcome checked next.
            Parser.Default.ParseArguments<LaunchArgs>(args)
              .WithParsed<LaunchArgs>(a =>
              {
                  launchArgs = a;
              })
              .WithNotParsed<LaunchArgs>(e =>
              {
                  err = StartupErrorType.ArgsError;
              });
            // Either a parse error or a missing options object ends start-up with the converted
            // error code, and no dialog is shown.
            if (err != StartupErrorType.OK || launchArgs == null)
            {
                launchArgs.SendExceptionToRecv(new Exception("ParseArguments fail"));
                return (int)err.ConvDialogResult(launchArgs);
            }
            // opendHandle is the window used as owner for modal dialogs (see FormHandle).
            // recvHandle is the window that receives each JSON result message.
            var dialogId = launchArgs.id;
            var url = launchArgs.url;
            var ptr = new IntPtr(launchArgs.opendHandle);
            var recvPtr = new IntPtr(launchArgs.recvHandle);
            WinFormUtil.SetFormDefaultIcon(Properties.Resources.nortarix);
            DialogResult dr = DialogResult.Abort;
            // Ids "0" through "8" each pick one dialog. Any other id leaves dr at Abort, which is
            // reported as UnknowError below.
            if (dialogId == "0")
            {
                //登录
                dr = ShowLoginDialog(url, ptr, recvPtr);
            }
            else if (dialogId == "1")
            {
                //授权
                dr = ShowAuthorizationDialog(url, ptr, recvPtr);
            }
            else if (dialogId == "2")
            {
                //快手授权
                dr = ShowKuaiShouAuthoDialog(url, ptr, recvPtr);
            }
            else if (dialogId == "3")
            {
                //轮播设置教程
                dr = ShowLetterDialog(url, ptr, recvPtr);
            }
            else if (dialogId == "4")
            {
                //扫码登录
                dr = ShowWXQRCodeDialog(url, ptr, recvPtr);
            }
            else if (dialogId == "5")
            {
                //资产中心
                dr = ShowAssetDialog(url, ptr, recvPtr);
            }else if (dialogId == "6")
            {
                //升级到企业版
                dr = ShowUpgradeDialog(url, ptr,recvPtr);
            }   else if (dialogId == "7")
            {
                //绑定设备
                dr = ShowBindDeviceDialog(url, ptr, recvPtr);
            }else if (dialogId == "8")
            {
                dr = ShowDistributeDialog(url, ptr, recvPtr);
            }
            // Only a dialog closed with OK counts as success. Cancel, Abort, Retry or closing the
            // window all map to UnknowError before being converted to the exit code.
            StartupErrorType resultErrorType = StartupErrorType.UnknowError;
            if (dr == DialogResult.OK)
            {
                resultErrorType = StartupErrorType.OK;
            }
            return (int)resultErrorType.ConvDialogResult(launchArgs);
        }

        /// <summary>
        /// Runs only when normal probing fails to find an assembly. For the three recognised
        /// library prefixes it looks one folder above the application base; for any other name it
        /// returns null, and the load fails as usual.
        /// </summary>
        private static Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
        {
            var path = "..\\";
            if (args.Name.StartsWith("VZUtils"))
            {
                // The simple name is the part before the first comma. For example, "CommandLine,
                // Version=…, Culture=neutral" becomes "CommandLine.dll".
                var name = args.Name.Split(',')[0] + ".dll";
                var localPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase ?? "", path, name);
                if (File.Exists(localPath))
                {
                    return Assembly.LoadFile(localPath);
                }


            }
            else if (args.Name.StartsWith("Utils.UI"))
            {
                var name = args.Name.Split(',')[0] + ".dll";
                var localPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase ?? "", path, name);
                if (File.Exists(localPath))
                {
                    return Assembly.LoadFile(localPath);
                }
            }
            else if (args.Name.StartsWith("CommandLine"))
            {
                var name = args.Name.Split(',')[0] + ".dll";
                var localPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase ?? "", path, name);
                if (File.Exists(localPath))
                {
                    return Assembly.LoadFile(localPath);
                }
            }

            return null;
        }

        /// <summary>
        /// 多平台直播
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="ptr"></param>
        /// <param name="recvPtr"></param>
        /// <returns></returns>
        public static DialogResult ShowDistributeDialog(string uri, IntPtr ptr, IntPtr recvPtr)
        {
            // Frame is kept as a nullable local so the proxy callback, created before the form
            // exists, can close it later through the captured variable.
            Form? frm = null;
            var proxy = new LetterCallbackProxy();
            // Every page call is forwarded to the receiver as a LetterRead event. Only the content
            // "0" also closes the dialog with OK; any other value leaves it open.
            proxy.callback = (info) =>
            {
                var jsonResult = new JsonResult();
                jsonResult.type = (int)BroswerEventType.LetterRead;
                jsonResult.content = info;
                WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                if (info == "0" && frm != null)
                {
                    frm.DialogResult = DialogResult.OK;
                }
            };
            // Order matters: script1 clears any earlier bridge object and script2 rebuilds it so
            // page calls to setResult reach the registered SetResult function. CreateMBForm
            // re-runs these scripts after page loads, so the object is rebuilt each time.
            var script1 = "nativeObject=null";
            var script2 = "if(!nativeObject){nativeObject = {setResult:function(json){ SetResult(json); }}}";
            var script3 = "document.documentElement.style.overflow = 'visible';";
            // 476×800, centred on screen, and shown without an owner window. Unlike the letter
            // dialog, this one lets the page scroll.
            frm = CreateMBForm(ptr, "多平台直播", new Size(476, 800), uri, proxy, null, new string[] { script1, script2, script3 });
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.TopLevel = true;
            if (frm != null)
            {
                var result = frm.ShowDialog();
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// 显示书
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public static DialogResult ShowLetterDialog(string uri, IntPtr ptr, IntPtr recvPtr)
        {
            // Same LetterRead forwarding and close-on-"0" rule as the streaming dialog, but in a
            // borderless 520×628 window with page scrolling hidden.
            Form? frm = null;
            var proxy = new LetterCallbackProxy();
            proxy.callback = (info) =>
            {
                var jsonResult = new JsonResult();
                jsonResult.type = (int)BroswerEventType.LetterRead;
                jsonResult.content = info;
                WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                if (info == "0" && frm != null)
                {
                    frm.DialogResult = DialogResult.OK;
                }
            };
            // Same clear-then-rebuild bridge pair as above, so the page can report through
            // nativeObject.setResult.
            var script1 = "nativeObject=null";
            var script2 = "if(!nativeObject){nativeObject = {setResult:function(json){ SetResult(json); }}}";
            var script3 = "document.documentElement.style.overflow = 'hidden';";
            var script4 = "document.documentElement.style.overflow = 'hidden';";
            frm = CreateMBForm(ptr, "给用户的一封信", new Size(520, 628), uri, proxy, null, new string[] { script1, script2, script3, script4 });
            // With no border there is no title bar or close box, so the page's "0" result is the
            // normal way to close this dialog with OK.
            frm.FormBorderStyle = FormBorderStyle.None;
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.TopLevel = true;
            if (frm != null)
            {
                var result = frm.ShowDialog();
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// 显示授权
        /// </summary>
        /// <param name="url"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static DialogResult ShowAuthorizationDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            // Shows the authorization page in a 460×380 window with no owner window.
            Form? frm = null;
            var proxy = new JsSanCodeCallbackProxy();
            // Unlike the letter dialogs, any page call closes the dialog with OK right after
            // forwarding its content as an Authorization event.
            proxy.callback = (info) =>
            {
                var jsonResult = new JsonResult();
                jsonResult.type = (int)BroswerEventType.Authorization;
                jsonResult.content = info;
                WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                if (frm != null)
                {
                    frm.DialogResult = DialogResult.OK;
                }
            };
            //初始化代理对象
            var script1 = "nativeScanCodeObject=null";
            // Exposes nativeScanCodeObject.scanOK to the page and routes it to the ScanOK function
            // registered from the proxy object.
            var script2 = "if(!nativeScanCodeObject){nativeScanCodeObject = {scanOK:function(json){ ScanOK(json); }}}";
            var script3 = "document.documentElement.style.overflow = 'hidden';";
            var script4 = "document.documentElement.style.overflow = 'hidden';";
            frm = CreateMBForm(ptr, "授权绑定微赞", new Size(460, 380), url, proxy, null, new string[] { script1, script2, script3, script4 });
            if (frm != null)
            {
                var result = frm.ShowDialog();
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// The three enterprise pages differ only in title and initial size. All of their behaviour
        /// lives in ShowEnterpriseDialog.
        /// </summary>
        private static DialogResult ShowBindDeviceDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            return ShowEnterpriseDialog(url, "绑定设备",new Size(1178,782), ptr, recvPtr);
        }

        private static DialogResult ShowUpgradeDialog(string url, IntPtr ptr ,IntPtr recvPtr)
        {
            return ShowEnterpriseDialog(url, "升级到企业版",new Size(790,556), ptr, recvPtr);
        }

        private static DialogResult ShowAssetDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            return ShowEnterpriseDialog(url, "资产中心",new Size(1178,782), ptr, recvPtr);
        }

        /// <summary>
        /// Hosts a page that can call back into many native actions, most of which are just relayed
        /// to the receiver as typed JSON events. It also accepts commands sent back into the window
        /// (CopyDataEvent) and keeps the page's user id in step with launchArgs.userId. It returns
        /// Abort if no MiniblinkForm could be made.
        /// </summary>
        private static DialogResult ShowEnterpriseDialog(string url,string title,Size size, IntPtr ptr, IntPtr recvPtr)
        {
            MiniblinkForm? frm = null;
            // Read by the background loop started on Shown. It is cleared only by
            // closeFormCallback, which ends that loop.
            var checkCookie = true;
            Task checkCookieTask = null;
            var proxy = new JsAssetCallbackProxy();
            // Tells the receiver with a Kill event, closes the dialog with OK, and stops the
            // periodic user-id check.
            proxy.closeFormCallback += () =>
            {
                if (frm != null)
                {
                    var json = new JsonResult
                    {
                        type = (int)BroswerEventType.Kill,
                        content = string.Empty
                    };
                    
                    launchArgs.SendToRecv(json);
                    //关闭窗口
                    frm.DialogResult = DialogResult.OK;
                    checkCookie = false;
                }
            };
            // A user id of "-1" means no user, so the page gets an empty id instead.
            proxy.openSmPersonalCallback += () =>
            {
                if (launchArgs.userId != "-1")
                {
                    frm.RunJs("window.SetUserid('" + JsString(launchArgs.userId) + "')");
                }
                else
                {
                    frm.RunJs("window.SetUserid('')");
                }
            };
            // These handlers only relay the page's payload (or an empty string) to the receiver
            // under the matching event type. The dialog stays open.
            proxy.addDataSourceCallback += (materialJson) =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.OpenMaterial,
                    content = materialJson
                });
            };
            proxy.showMaterialDetailCallback += (materialJson) =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.ShowMaterialDetail,
                    content = materialJson
                });
            };
            proxy.setSwitchEthernetCallback += (json) =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.SetSwitchEthernet,
                    content = json
                });
            };
            proxy.bindServiceCallback += () =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.BindService,
                    content = string.Empty
                });
            };
            proxy.restartClientCallback += () =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.RestartClient,
                    content = string.Empty
                });
            };
            
            proxy.openUrlOnBroswerCallback += (openUrl) =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.OpenUrlOnBroswer,
                    content = openUrl
                });
            };
            // Page-driven resizing and restyling go through the shared helpers below. A malformed
            // request is silently ignored.
            proxy.setFormSizeCallback += (json) =>
            {
                SetFormSize(frm, json);
            };
            proxy.setFormStyleCallback += (json) =>
            {
                SetFormStyle(frm, json);
            };
            proxy.saveNotRestatClientCallback += () =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.SaveNotRestartClient,
                    content = string.Empty
                });
            };
            // Reports the logout to the receiver and closes the dialog with OK.
            proxy.logoutCallback += () =>
            {
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.LogoutRecvClient,
                    content = string.Empty
                });
                frm.DialogResult = DialogResult.OK;
            };
            // The first callback runs on every network response and the second at the end of every
            // URL load. Both push the current user id into the page, so it is set again after each
            // navigation.
            Action<MiniblinkForm?, NetResponseEventArgs?> uriLoadEndCallback = (mbForm, e) =>
            {
                if (launchArgs.userId != "-1")
                {
                    mbForm.RunJs("window.SetUserid('" + JsString(launchArgs.userId) + "')");
                }
                else
                {
                    mbForm.RunJs("window.SetUserid('')");
                }
            };
            Action<MiniblinkForm?, LoadUrlEndArgs> mainUriLoadEndCallback = (mbForm, e) =>
            {
                if (launchArgs.userId != "-1")
                {
                    mbForm.RunJs("window.SetUserid('" + JsString(launchArgs.userId) + "')");
                }
                else
                {
                    mbForm.RunJs("window.SetUserid('')");
                }
            };
            // No startup scripts are passed, because this page's bridge is only the registered
            // proxy object. FllowTitle makes the window title track the page title.
            var param = CreateMBParam.Create(ptr, title, size, url, proxy, uriLoadEndCallback, mainUriLoadEndCallback, Array.Empty<string>());
            param.FllowTitle = true;
            frm = CreateMBForm(param) as MiniblinkForm;
            // Checking the cast result guards the handlers below, which need MiniblinkForm
            // members.
            if (frm == null)
            {
                return DialogResult.Abort;
            }

            // Once visible, the window reports its process id and native handle to the receiver,
            // for example {"pid":4120,"hwnd":655432}, so that side can address it directly.
            frm.Shown += (sender, e) => {
                var openInfo = new { pid = Process.GetCurrentProcess().Id, hwnd = frm.Handle.ToInt64() };
                launchArgs.SendToRecv(new JsonResult
                {
                    type = (int)BroswerEventType.BroswerOpened,
                    content = openInfo.ObjectToJson()
                });
                // A background task wakes every 3 seconds while checkCookie is true. Each pass
                // runs on the UI thread through SafeInvoke, because the page can only be queried
                // there.
                checkCookieTask = Task.Factory.StartNew(() =>
                {
                    while (checkCookie)
                    {
                        frm.SafeInvoke((obj) =>
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if (launchArgs.userId != "-1")
                            {
                                // If HasSmUserId does not answer "true" in any letter case, the id
                                // is set again. So "True" leaves the page alone, while null or
                                // "false" triggers SetUserid.
                                var cookieCheckRetJson = frm.CallJsFunc("HasSmUserId", new object[] { launchArgs.userId });
                                if (cookieCheckRetJson == null || cookieCheckRetJson.ToString().ToLower() != "true")
                                {
                                    frm?.RunJs("window.SetUserid('" + JsString(launchArgs.userId) + "')");
                                }
                            }
                            else
                            {
                                var cookieCheckRetJson = frm.CallJsFunc("HasSmUserId", new object[] { launchArgs.userId });
                                if (cookieCheckRetJson == null || cookieCheckRetJson.ToString().ToLower() != "true")
                                {
                                    frm?.RunJs("window.SetUserid('')");
                                }
                            }
                        });
                        Thread.Sleep(3000);
                    }
                });
            };

            // Commands from other windows arrive as JSON with a numeric type. Unlisted types are
            // ignored.
            frm.CopyDataEvent += (sender, e) =>
            {
                var ret = JsonExt.JsonToT<JsonResult>(e.Content);
                switch (ret.type)
                {
                    // Navigates this window to the URL given in content.
                    case (int)BroswerEventType.LoadUri:
                        var loadUrl = ret.content;
                        frm.LoadUri(loadUrl);
                        break;
                    case (int)BroswerEventType.SendPushStreamChartData:
                        {
                            // Data is escaped with JsString so quotes or backslashes in the JSON
                            // cannot end the single-quoted JavaScript literal early.
                            frm.RunJs("window.GetStreamData('" + JsString(ret.content) + "')");
                            break;
                        }
                    case (int)BroswerEventType.SendPushStreamSummaryData:
                        {
                            frm.RunJs("window.GetRateJson('" + JsString(ret.content) + "')");
                            break;
                        }
                    case (int)BroswerEventType.SendDeviceChartData:
                        {
                            frm.RunJs("window.GetDeviceMonitorData('" + JsString(ret.content) + "')");
                            break;
                        }
                    case (int)BroswerEventType.SendDeviceChartSummartData:
                        {
                            frm.RunJs("window.GetDeviceMonitorJson('" + JsString(ret.content) + "')");
                            break;
                        }
                    // Acts only when the icon path actually changes; a null content is stored as
                    // an empty string. An empty value restores the built-in icon, and any other
                    // value is loaded by UpdateIco from the new path.
                    case (int)BroswerEventType.ChangeBrand:
                        {
                            Trace.WriteLine("broswer update ico ret:" + ret.content);
                            if (frm != null && launchArgs.icoPath != ret.content)
                            {
                                launchArgs.icoPath = ret.content ?? "";
                                // The icon is changed on the UI thread, because this handler may
                                // run elsewhere.
                                frm.Invoke(() => {
                                    if(string.IsNullOrEmpty(ret.content))
                                    {
                                        frm.Icon = Properties.Resources.nortarix;
                                    }
                                    else
                                    {
                                        UpdateIco(frm);
                                    }
                                });
                            }
                            break;
                        }
                }
            };
            if (frm != null)
            {
                //负责表单的背景色设置问题，需要设置Miniblink控件的背景色设置为对话框背景色
                frm.BackColor = Color.FromArgb(59, 61, 67);
                frm.StartPosition = FormStartPosition.CenterScreen;
                // Owning the modal dialog by the opener's handle keeps it in front of the
                // launching window.
                var result = frm.ShowDialog(new FormHandle(ptr));
                frm.Dispose();
                return result;
            }
            return DialogResult.Abort;
        }

        /// <summary>
        /// Expects JSON with string "width" and "height" values. A missing key counts as 0, and a
        /// size is applied only when both are positive. A non-numeric value makes int.Parse throw,
        /// which the empty catch swallows, leaving the window unchanged.
        /// </summary>
        private static void SetFormSize(MiniblinkForm? frm, string? json)
        {
            try
            {
                var dict = json.JsonToT<Dictionary<string, string>>();
                int width = 0, height = 0;
                if (dict?.ContainsKey("width") == true)
                {
                    width = int.Parse(dict["width"]);
                }
                if (dict?.ContainsKey("height") == true)
                {
                    height = int.Parse(dict["height"]);
                }
                if (width > 0 && height > 0)
                {
                    frm.ClientSize = new System.Drawing.Size(width, height);
                    if (frm.FormBorderStyle == FormBorderStyle.None)
                    {
                        // A borderless window is clipped again to a rounded rectangle with radius
                        // 28 on all four corners, so the corners follow the new size.
                        var path = DrawToBitmapUtil.CreateRoundedRectanglePath(frm.ClientRectangle,28,true,true,true,true);
                        frm.Region = new Region(path);
                    }
                    var screen = Screen.FromControl(frm);
                    if (screen != null)
                    {
                        int screenWidth = screen.WorkingArea.Width;
                        int screenHeight = screen.WorkingArea.Height;
                        // Centres the outer bounds in the working area. For example, a working
                        // area of 1920×1040 at (0,0) and an 800×600 window give the location
                        // (560,220).
                        frm.Location = new Point(screen.WorkingArea.Left + (screenWidth - frm.Width) / 2, screen.WorkingArea.Top + (screenHeight - frm.Height) / 2);

                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Two steps run in order inside one try: transparency, then border style. If the first
        /// step throws, the shared catch also skips the second. A null or unparsable JSON string
        /// ends at the first dictionary access.
        /// </summary>
        private static void SetFormStyle(MiniblinkForm? frm, string? json)
        {
            try
            {
                //(新增) 动态调整窗体形态(支持不规则外形窗体，支持透明窗体)
                var dict = json.JsonToT<Dictionary<string, string>>();
                Action applyTransparency = () => {
                    var enableTransparency = false;
                    var a = 0;
                    var r = 0;
                    var g = 0;
                    var b = 0;
                    // Transparency is applied only when all five keys are present and parse:
                    // enableTransparency as a bool, and a, r, g, b as ints. Any gap skips the
                    // whole step without an error.
                    if (dict.ContainsKey("enableTransparency") && bool.TryParse(dict["enableTransparency"], out bool result))
                    {
                        enableTransparency = result;
                    }
                    else
                    {
                        return;
                    }
                    if (!dict.ContainsKey("a") || !int.TryParse(dict["a"], out a))
                    {
                        return;
                    }
                    if (!dict.ContainsKey("r") || !int.TryParse(dict["r"], out r))
                    {
                        return;
                    }
                    if (!dict.ContainsKey("g") || !int.TryParse(dict["g"], out g))
                    {
                        return;
                    }
                    if (!dict.ContainsKey("b") || !int.TryParse(dict["b"], out b))
                    {
                        return;
                    }
                    // The key is switched on or off before its colour is set. Component values
                    // outside 0–255 make Color.FromArgb throw at that point.
                    frm.SetFormTransparencyKey(enableTransparency);
                    frm.TransparencyKey = Color.FromArgb(a, r, g, b);
                };
                applyTransparency.Invoke();

                // Only the value "none" does anything. It removes the border once; a window that
                // is already borderless is left as is. It then clips the window to a rounded
                // rectangle with radius 28 and sets DropByClass. No other value restores a border.
                var applyBorderless = () =>
                {

                    //无边框外形处理
                    if (dict.ContainsKey("formBorderStyle"))
                    {
                        if (dict["formBorderStyle"]?.ToString() == "none")
                        {
                            if(frm.FormBorderStyle == FormBorderStyle.None)
                            {
                                return;
                            }
                            frm.FormBorderStyle = FormBorderStyle.None;
                            var path = DrawToBitmapUtil.CreateRoundedRectanglePath(frm.ClientRectangle, 28, true, true, true, true);

                            frm.Region = new Region(path);

                            frm.DropByClass = true;
                        }
                    }
                };
                applyBorderless.Invoke();

            }
            catch
            {

            }

        }

        /// <summary>
        /// 扫描微信
        /// </summary>
        /// <param name="url"></param>
        /// <param name="ptr"></param>
        /// <param name="recvPtr"></param>
        /// <returns></returns>
        private static DialogResult ShowWXQRCodeDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            // Account dialog: a 468×404 window owned by the opener, with the same bridge object as
            // the login dialog.
            Form? frm = null;
            var proxy = new JsUserAccountCallbackProxy();
            // Any account data from the page is forwarded as a WXQRCode event and closes the
            // dialog with OK.
            proxy.callback = (info) =>
            {
                var jsonResult = new JsonResult();
                jsonResult.type = (int)BroswerEventType.WXQRCode;
                jsonResult.content = info;
                WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                if (frm != null)
                {
                    frm.DialogResult = DialogResult.OK;
                }
            };
            // A close request from the page is reported as Kill and also ends the dialog with OK,
            // so the exit code cannot tell it apart from a completed scan.
            proxy.closeFormCallback += () =>
            {
                if (frm != null)
                {
                    var json = new JsonResult
                    {
                        type = (int)BroswerEventType.Kill,
                        content = string.Empty
                    };

                    launchArgs.SendToRecv(json);
                    //关闭窗口
                    frm.DialogResult = DialogResult.OK;

                }
            };
            //初始化代理对象
            var script1 = "nativeUserAccountObject=null";
            var script2 = "if(!nativeUserAccountObject){nativeUserAccountObject = {setUserAccountInfo:function(json){ SetUserAccountInfo(json); }}}";
            var script3 = "document.documentElement.style.overflow = 'hidden';";
            var script4 = "document.documentElement.style.overflow = 'hidden';";
            frm = CreateMBForm(ptr, "芯象权限提醒", new Size(468, 404), url, proxy, null, new string[] { script1, script2, script3, script4 });
            if (frm != null)
            {
                var result = frm.ShowDialog(new FormHandle(ptr));
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// 显示登录
        /// </summary>
        /// <param name="url"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        private static DialogResult ShowLoginDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            // Login dialog, 482×714, owned by the opener. The page can also resize and restyle the
            // window, and its title follows the page title.
            Form? frm = null;
            var proxy = new JsUserAccountCallbackProxy();
            // Account data is sent to the receiver as a Login event, and the dialog closes with
            // OK.
            proxy.callback = (info) =>
            {
                var jsonResult = new JsonResult();
                jsonResult.type = (int)BroswerEventType.Login;
                jsonResult.content = info;
                WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                if (frm != null)
                {
                    frm.DialogResult = DialogResult.OK;
                }
            };
            // The form is stored as Form, so the helpers get it through as. It is always a
            // MiniblinkForm, because CreateMBForm only builds that type.
            proxy.setFormSizeCallback += (json) =>
            {
                SetFormSize(frm as MiniblinkForm, json);
            };
            proxy.setFormStyleCallback += (json) =>
            {
                SetFormStyle(frm as MiniblinkForm, json);
            };
            proxy.closeFormCallback += () =>
            {
                if (frm != null)
                {
                    var json = new JsonResult
                    {
                        type = (int)BroswerEventType.Kill,
                        content = string.Empty
                    };

                    launchArgs.SendToRecv(json);
                    //关闭窗口
                    frm.DialogResult = DialogResult.OK;
                }
            };
            //初始化代理对象
            var script1 = "nativeUserAccountObject=null";
            var script2 = "if(!nativeUserAccountObject){nativeUserAccountObject = {setUserAccountInfo:function(json){ SetUserAccountInfo(json); }}}";

            // Only the bridge scripts are passed, so unlike the other account dialog this page
            // keeps its own scrolling.
            var param = CreateMBParam.Create(ptr, "登录/注册", new Size(482, 714), url, proxy, null, new string[] { script1, script2 });
            param.FllowTitle = true;
            frm = CreateMBForm(param);
            if (frm != null)
            {
                var result = frm.ShowDialog(new FormHandle(ptr));
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// 快手授权
        /// </summary>
        /// <param name="url"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        private static DialogResult ShowKuaiShouAuthoDialog(string url, IntPtr ptr, IntPtr recvPtr)
        {
            // Third-party OAuth page, 1024×768, with no bridge object. The result is read from
            // response URLs in two phases tracked by hasGrant.
            Form? frm = null;
            var hasGrant = false;
            //取得快手返回的授权码
            Action<MiniblinkForm?, NetResponseEventArgs?> uriLoadEndCallback = (mbForm, e) =>
            {
                if (!hasGrant)
                {
                    // Phase one waits for a response whose URL contains the grant path. IndexOf
                    // must be above 0, so a match at the very start does not count. That response
                    // only arms phase two.
                    if (e != null && !string.IsNullOrEmpty(e.Url) && e.Url.IndexOf("oauth2/web/api/grant") > 0)
                    {
                        hasGrant = true;
                        return;
                    }
                }
                else
                {
                    // After the grant, the first response URL with both "code=" and "state=" is
                    // sent whole. For example, ".../cb?code=ab&state=x" becomes content
                    // {"url":".../cb?code=ab&state=x"} under KuaiShouAuthor, and the dialog closes
                    // with OK.
                    if (e != null && !string.IsNullOrEmpty(e.Url) && e.Url.IndexOf("code=") > 0 && e.Url.IndexOf("state=") > 0)
                    {
                        //发送给comm
                        var jsonResult = new JsonResult();
                        jsonResult.type = (int)BroswerEventType.KuaiShouAuthor;
                        jsonResult.content = new Dictionary<string, object>() { { "url", e.Url } }.ObjectToJson();
                        WindowsApi.SendCopyDataStruct(recvPtr, jsonResult.ObjectToJson());
                        if (frm != null)
                        {
                            frm.DialogResult = DialogResult.OK;
                        }
                    }
                }
            };
            var script2 = "document.documentElement.style.overflow = 'hidden';";
            var script3 = "document.documentElement.style.overflow = 'hidden';";
            // A null proxy means jsAction registers nothing and only runs the two overflow
            // scripts.
            frm = CreateMBForm(ptr, "快手授权", new Size(1024, 768), url, null, uriLoadEndCallback, new string[] { script2, script3 });
            if (frm != null)
            {
                var result = frm.ShowDialog(new FormHandle(ptr));
                frm.Dispose();
                return result;
            }
            return DialogResult.Retry;
        }

        /// <summary>
        /// Both overloads just pack their arguments into CreateMBParam. The second one also carries
        /// a callback for the end of every URL load.
        /// </summary>
        private static Form? CreateMBForm(IntPtr opener, string title, Size size, string uri, object proxy, Action<MiniblinkForm?, NetResponseEventArgs?>? uriLoadEndCallback, params string[] jsScripts)
        {
            return CreateMBForm(CreateMBParam.Create(opener, title, size, uri, proxy, uriLoadEndCallback, jsScripts));
        }

        private static Form? CreateMBForm(IntPtr opener, string title, Size size, string uri, object proxy, Action<MiniblinkForm?, NetResponseEventArgs?>? uriLoadEndCallback, Action<MiniblinkForm?, LoadUrlEndArgs> mainUriLoadEndCallback, params string[] jsScripts)
        {
            return CreateMBForm(CreateMBParam.Create(opener, title, size, uri, proxy, uriLoadEndCallback, mainUriLoadEndCallback, jsScripts));
        }

        /// <summary>
        /// JavaScriptStringEncode escapes quotes, backslashes and control characters for embedding
        /// in a JS string literal, and null becomes empty. For example, O'Neil becomes O\'Neil,
        /// which fits safely inside the single quotes used by the RunJs calls.
        /// </summary>
        private static string JsString(string? value)
        {
            return HttpUtility.JavaScriptStringEncode(value ?? string.Empty);
        }

        /// <summary>
        /// Leaves the current icon when the path from launchArgs does not exist or the file cannot
        /// be read as an icon.
        /// </summary>
        static void UpdateIco(Form frm)
        {
            if(!FileUtil.IsFileExist(launchArgs.icoPath))
            {
                return;
            }
            try
            {
                Icon ico = new Icon(launchArgs.icoPath);
                frm.Icon = ico;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the browser window, sets the network proxy, wires the load, console and popup
        /// events, and starts loading the URL. It returns the form unshown; callers own it and
        /// dispose it after ShowDialog.
        /// </summary>
        private static Form CreateMBForm(CreateMBParam param)
        {
            var opener = param.Opener;
            var title = param.Title;
            var size = param.Size;
            var uri = param.Uri;
            var proxy = param.Proxy;
            var uriLoadEndCallback = param.UriLoadEndCallback;
            // Only http: and https: addresses, in any letter case, get the loading dialog when the
            // window is shown.
            var isNetUrl = uri.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https:", StringComparison.OrdinalIgnoreCase);
            var jsScripts = param.JSScripts;
            FrmLoading? frmLoading = null;
            int httpStatusCode = 0;

            // Manual start position is the default here; most callers switch to CenterScreen. DPI
            // scaling is based on 96 dpi, so the given size is in 100 % units.
            var frm = new MiniblinkForm(param.IsTransparent ?? false)
            {
                Text = title,
                ClientSize = size,
                StartPosition = FormStartPosition.Manual,
                MaximizeBox = false,
                MinimizeBox = false,
                AutoScaleMode = AutoScaleMode.Dpi,
                AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F),
            };

            UpdateIco(frm);
            try
            {
                WKEProxy? proxyInfo = null;
                // A proxy is taken from the settings file named in the options only if that file
                // yields a valid setting. The port is cast to ushort for the browser's proxy
                // structure.
                if (launchArgs != null && !string.IsNullOrEmpty(launchArgs.proxyFile))
                {
                    var proxySetting = ProxySetting.GetProxyByType(launchArgs.proxyFile, false);
                    if (proxySetting?.IsValid == true)
                    {
                        proxyInfo = new WKEProxy
                        {
                            Type = wkeProxyType.HTTP,
                            HostName = proxySetting.Address,
                            Port = (ushort)proxySetting.Port
                        };
                    }
                }
                // With no usable setting, an explicit None proxy is used instead.
                if (!proxyInfo.HasValue)
                {
                    proxyInfo = new WKEProxy
                    {
                        Type = wkeProxyType.None
                    };
                }

                // After the fallback this always has a value, so SetProxy runs on every form, and
                // the chosen proxy is logged to the receiver. Any exception is reported and the
                // form is built without it.
                if (proxyInfo.HasValue)
                {
                    frm.SetProxy(proxyInfo.Value);
                    launchArgs?.SendInfoMessageToRecv($"Set Broswer proxy:{JsonExt.ObjectToJson(proxyInfo)}");
                }
            }
            catch (Exception ex)
            {
                launchArgs?.SendExcpetion(ex);
            }
            // A copy of the startup scripts that jsAction reads on each run.
            List<string>? jsList = jsScripts == null ? new List<string>() : new List<string>(jsScripts);
            frm.Context.SetDefaultContext();
            // Registers the .NET bridge object (or each object in a List<object>) and then runs
            // every non-empty script in order. Registration comes first so the scripts can refer
            // to the registered functions.
            Action jsAction = () =>
            {
                if (proxy != null)
                {
                    if (proxy is List<object> list)
                    {
                        foreach (var item in list)
                        {
                            frm.RegisterNetFunc(item);
                        }
                    }
                    else
                    {
                        frm.RegisterNetFunc(proxy);
                    }
                }
                if (jsList?.Count > 0)
                {
                    foreach (var js in jsList)
                    {
                        if (!string.IsNullOrEmpty(js))
                        {
                            frm.RunJs(js);
                        }
                    }
                }
            };
            // Every network response re-runs jsAction and the caller's callback, records status
            // 200, and closes the loading dialog on the UI thread if it is showing.
            frm.NetResponse += (sender, e) =>
            {
                jsAction.Invoke();
                httpStatusCode = 200;
                uriLoadEndCallback?.Invoke(frm, e);
                //实在没法统一在Shown事件监听进度条状态了
                frm.UpdateUI(() => {
                    frmLoading?.OK();
                });
            };
            // For each URL load, jsAction runs again when the load that ends is the exact start
            // URI. The main load-end callback, however, runs for every load.
            frm.LoadUrlBegin += (sender, e) =>
            {
                e.WatchLoadUrlEnd((s) => {
                    if (e.Url == uri)
                    {
                        jsAction.Invoke();
                    }
                    param?.MainUriLoadEndCallback?.Invoke(frm, s);
                });
            };
            // When FllowTitle is set, the window title is copied from the page title after each
            // URL change and when the document is ready.
            if (param.FllowTitle)
            {
                frm.UrlChanged += (sender, e) =>
                {
                    frm.Text = frm.DocumentTitle;
                };
                frm.DocumentReady += (sender, e) =>
                {
                    frm.Text = frm.DocumentTitle;
                };
            }
            // Each console line is traced. Error-level messages go to the receiver as exceptions,
            // and all other levels as info messages.
            frm.ConsoleMessage += (sender, e) =>
            {
                var message = $"type:{e?.Level.ToString() ?? ""},message:{e?.Message ?? ""}";
                Trace.WriteLine(message);
                if (e.Level == wkeConsoleLevel.Error)
                {
                    launchArgs?.SendExcpetion(new Exception($"Browser error:{e?.Message ?? "Unknow Error"}"));
                }
                else
                {
                    launchArgs?.SendInfoMessageToRecv(message);
                }

            };
            // A request for a new window opens a separate 800×600 window with its own browser. It
            // is not modal, and its title follows the page's document title.
            frm.NavigateBefore += (sender, e) =>
            {
                if (e.Type == NavigateType.NewWindow)
                {
                    var frmMB = new Form() { Text = "", Size = new System.Drawing.Size(800, 600) };
                    var browser = new Miniblink.MiniblinkBrowser();
                    browser.Dock = DockStyle.Fill;
                    browser.FireDropFile = false;
                    browser.NetResponse += (sender1, e1) =>
                    {
                        var docTitle = browser.DocumentTitle;
                        frmMB.UpdateUIAsync((_docTitle) =>
                        {
                            frmMB.Text = _docTitle;
                        }, docTitle);
                    };
                    frmMB.Controls.Add(browser);
                    frmMB.Shown += (sender1, e1) =>
                    {
                        browser.LoadUri(e.Url);
                    };
                    frmMB.Show();
                }
            };
            // The loading dialog is modal and owned by the opener, so this handler waits until it
            // closes. While it is up, frmLoading points to it so NetResponse can close it with OK.
            frm.Shown += (sender, e) =>
             {

                 if (isNetUrl)
                 {
                     var _frmLoading = new FrmLoading(null);
                     frmLoading = _frmLoading;
                     var dr = _frmLoading.ShowDialog(new FormHandle(opener));
                     frmLoading = null;
                     // OK without any response seen means the user dismissed the loader before the
                     // page answered, so an error box shows the status (still 0). Any other result
                     // stops the page from loading.
                     if (dr == DialogResult.OK)
                     {
                         //如果在加载的时候就点击了确认按钮就检查结果，否则维持加载状态继续进行下一步(加载完成取消加载状态显示)
                         if (httpStatusCode != 200)
                         {
                             if (httpStatusCode != 200)
                             {
                                 MessageBox.Show($"访问登录页面出错,错误代码:{httpStatusCode}", "", MessageBoxButtons.OK);
                             }
                             return;
                         }
                     }
                     else
                     {
                         //停止加载
                         frm?.StopLoading();
                         return;
                     }
                 }
             };
            // Loading starts before ShowDialog, so responses may arrive before the loading dialog
            // appears; in that case frmLoading is still null and nothing is closed.
            frm.LoadUri(uri);
            return frm;
        }

        /// <summary>
        /// Wraps a raw window handle, such as the opener's handle from the command line, as an
        /// IWin32Window so ShowDialog can use a window from another process as owner.
        /// </summary>
        public class FormHandle : IWin32Window
        {
            IntPtr ptr;
            public FormHandle(IntPtr ptr)
            {
                this.ptr = ptr;
            }

            public IntPtr Handle => ptr;
        }
    }
}
