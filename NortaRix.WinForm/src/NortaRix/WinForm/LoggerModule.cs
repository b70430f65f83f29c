/*
 * Registers a WrappingFullLogger over SplatLogger as the singleton ILogger and keeps the service
 * provider during pre-initialization. Initialize then points SplatLogger's static LoggerInterface
 * at the application context's logger, so it depends on OnPreApplicationInitialization having run
 * first.
 */
using Autofac;
using NortaRix.Core;
using Splat;
using System;

namespace NortaRix.WinForm;

/// <summary>
/// 初始化日志
/// </summary>
[DependsOn(typeof(WinFormModule))]
public sealed class LoggerModule : QModule, IInitializable
{
    public IServiceProvider ServiceProvider { get;private set; }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.ServiceBuilder.Register(ctx => new WrappingFullLogger(new SplatLogger())).AsSelf().As<ILogger>().SingleInstance();
    }

    public override void OnPreApplicationInitialization(ApplicationInitializationContext context)
    {
        ServiceProvider = context.ServiceProvider;
    }

    public void Initialize()
    {
        SplatLogger.LoggerInterface = ServiceProvider.GetService<WinFormApplicationContext>().LoggerInterface;
    }
}
