/*
 * Declares a dependency on QCoreModule and, in ConfigureServices, registers Autofac modules from
 * the view and dialog assemblies, exposes the static Messager singleton as IMessager, and enables
 * code-page encodings.
 */
using Autofac;
using NortaRix.Core;
using NortaRix.Core.Logging;
using NortaRix.WinForm.Message;

namespace NortaRix.WinForm
{
    [DependsOn(
        typeof(QCoreModule)
        )]
    public class WinFormModule : QModule
    {
        /// <summary>
        /// IMessager resolves to the same Messager.Instance whose Invoker StartAsync sets; the
        /// encoding provider registration is process-wide, not scoped to this container.
        /// </summary>
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Scans the assemblies containing these two types for Autofac modules.
            context.ServiceBuilder.RegisterAssemblyModules(typeof(NortaRix.WinForm.Views.LoadingView).Assembly);
            context.ServiceBuilder.RegisterAssemblyModules(typeof(NortaRix.WinForm.Dialog.IDialogFactory).Assembly);
           

            //构建公用组件
            context.ServiceBuilder.RegisterInstance(Messager.Instance).As<IMessager>();

            //支持中文编码
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }
    }

}
