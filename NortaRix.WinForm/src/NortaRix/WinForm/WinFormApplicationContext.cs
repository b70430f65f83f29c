/*
 * Base class for a WinForms host, where derived classes supply the startup module, data folder,
 * mutex name, single-instance flag and logging. Initialization enforces a single running instance
 * through a named mutex and builds the QApplication with Autofac and ReactiveUI wired up. It must
 * return true before Run, because the host builder uses the application it creates. Run builds a
 * generic host with this object as its hosted service, so the host calls StartAsync, which
 * initializes the application and runs the main window's message loop. Unhandled exceptions from
 * the UI thread and from other threads are forwarded through the static ExceptionHandler.
 */
using Autofac;
using Microsoft.Extensions.Hosting;
using NortaRix.Core;
using NortaRix.WinForm.Logging;
using Splat.Autofac;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace NortaRix.WinForm
{
    /// <summary>
    /// winform应用程序上下文
    /// </summary>
    public abstract class WinFormApplicationContext : IHostedService, IApplicationContext
    {
        #region 全局异常接管
        /// <summary>
        /// Receives both kinds of unhandled exception with a null sender and a source type that
        /// tells them apart. A UI-thread exception with no subscriber here is swallowed, because
        /// CatchException mode routes it to ThreadException instead of ending the process.
        /// </summary>
        public static EventHandler<ApplicationExceptionEventArgs> ExceptionHandler;

        /// <summary>
        /// Runs once, the first time the type is used; SetUnhandledExceptionMode throws
        /// InvalidOperationException once windows exist on the thread, so the class must be touched
        /// before any form is created.
        /// </summary>
        static WinFormApplicationContext()
        {
            // Add the event handler for handling UI thread exceptions to the event.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(UIThreadException);

            // Add the event handler for handling non-UI thread exceptions to the event.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
        }
        /// <summary>
        /// UI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            ExceptionHandler?.Invoke(null, new ApplicationExceptionEventArgs(ApplicationExceptionSourceType.Thread, ex));
        }

        /// <summary>
        /// 非UI线程异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be an object that is not an Exception, in which case the handler
            // receives a null Exception.
            var ex = e.ExceptionObject as Exception;
            ExceptionHandler?.Invoke(null, new ApplicationExceptionEventArgs(ApplicationExceptionSourceType.UnHandled, ex));
        }
        #endregion

        #region 类型执行
        /// <summary>
        /// Forces the static constructors of the given types to run, each at most once per process;
        /// the first failure ends the loop, so later types are not run, and the exception is
        /// rethrown only when throwException is true.
        /// </summary>
        public static void RunClassConstructors(bool throwException, params Type[] types)
        {
            try
            {
                foreach (Type type in types)
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw ex;
            }
        }
        #endregion

        #region 流程控制
        private Form _mainWindow;
        private Icon _defaultIcon;
        /// <summary>
        /// 获取或设置主窗体
        /// </summary>
        public Form MainWindow
        {
            get
            {
                return _mainWindow;
            }

            set
            {
                _mainWindow = value;
            }
        }

        public Icon DefaultIcon
        {
            get
            {
                return _defaultIcon;
            }

            set
            {
                _defaultIcon = value;
            }
        }

        private static Mutex _mutex;
        public static Process GetExistProcess()
        {
            var currentProcess = Process.GetCurrentProcess();
            foreach (var process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                // Skips this process and any instance without a main window handle, for example
                // one still starting; the first match by process name is returned.
                if (process.Id != currentProcess.Id && process.MainWindowHandle != IntPtr.Zero)
                    return process;
            }
            return null;
        }

        public abstract Type StartupModuleType { get; }
        public abstract string AppDataFolder { get; }
        public abstract string MutexName { get; }
        public abstract bool SingleProcess { get; }
        public abstract LoggerInterface LoggerInterface { get; }
        protected abstract void ExistProcessHandler(Process p);
        public WinFormApplicationContext()
        {

        }
        public WinFormApplicationContext(Form mainForm)
        {
            _mainWindow = mainForm;
        }

        public abstract void PreInitialization(Action preLoadAction);

        public bool Initialization()
        {
            if (SingleProcess)
            {
                Process existProcess = null;
                Mutex mutex;
                // An existing mutex means another instance holds it, so that instance is handed to
                // ExistProcessHandler and startup is refused; if no windowed instance is found,
                // startup is refused with only a trace message.
                if (Mutex.TryOpenExisting(MutexName, out mutex))
                {
                    existProcess = GetExistProcess();
                    if (existProcess == null)
                    {
                        Trace.WriteLine($"Who hold {MutexName}???");
                        return false;
                    }
                    var e = new ApplicationSingleEventArgs();
                    ExistProcessHandler(existProcess);
                    e?.ActionWhenProcessExsit?.Invoke(existProcess);

                    return false;
                }
                // Creates the mutex owned by this instance and keeps it in a static field so it
                // stays referenced for the life of the process.
                mutex = new Mutex(true, MutexName);
                _mutex = mutex;
            }

            application = new QApplication(StartupModuleType, AppDataFolder, builder =>
            {
                var dependencyResolver = builder.UseAutofacDependencyResolver();
                builder.RegisterInstance(dependencyResolver);

                // Registers this context under its runtime type, the base class and the interface,
                // so any of the three resolves to the same object.
                builder.RegisterInstance(this)
                  .As(this.GetType(), typeof(WinFormApplicationContext), typeof(IApplicationContext));
                ReactiveUI.DependencyResolverMixins.InitializeReactiveUI(dependencyResolver);
            });
            return true;
        }

        public QApplication application { get; private set; }

        private Microsoft.Extensions.Hosting.IHostBuilder CreateBuilder()
        {

            return Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
                .UseServiceProviderFactory(application.Factory)
                .ConfigureAppConfiguration(c =>
                {
                })
                .UseQLog()
                .ConfigureServices((context, serivces) =>
                {
                    // Registers this instance as the hosted service, which is how the host comes
                    // to call StartAsync.
                    Microsoft.Extensions.DependencyInjection.ServiceCollectionHostedServiceExtensions.AddHostedService(serivces, s => this);
                }
            );
        }

        public IServiceProvider ServiceProvider => application.ServiceProvider;

        public IContainer ServiceContainer => application.ServiceContainer;

        public void Run()
        {
            var host = CreateBuilder()
                .Build();
            // Blocks until the host stops, which StartAsync asks for once the main window has
            // closed.
            host.Run();
            host.Dispose();
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Every await here is on a completed task, so the whole method, the message loop
            // included, runs synchronously on the thread that started the host.
            await Task.CompletedTask;
            // Points the dependency resolver at the built container before application.Initialize
            // runs.
            ServiceProvider.GetService<AutofacDependencyResolver>().SetLifetimeScope(ServiceContainer);

            application.Initialize();
            // With no IMainWindowHolder<Form> registered, no message loop starts and StartAsync
            // returns at once; otherwise the host stops when the main window has closed.
            if (ServiceProvider.TryGetService(typeof(IMainWindowHolder<Form>), out object window))
            {
                // The messenger's invoker is set before the main window's message loop starts.
                NortaRix.WinForm.Message.Messager.Instance.Invoker = new NortaRix.WinForm.Message.UIInvoker(null);
                Application.Run((window as IMainWindowHolder<Form>).Value);
                ServiceProvider.GetService<IHostApplicationLifetime>().StopApplication();
            }
            await Task.CompletedTask;
        }
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        #endregion
    }

    public class ApplicationExceptionEventArgs : EventArgs
    {
        public ApplicationExceptionEventArgs(ApplicationExceptionSourceType sourceType, Exception exception)
        {
            SourceType = sourceType;
            Exception = exception;
        }
        public ApplicationExceptionSourceType SourceType { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class ApplicationSingleEventArgs : EventArgs
    {
        public Action<Process> ActionWhenProcessExsit
        {
            get; set;
        }
    }


}
