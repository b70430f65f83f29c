/*
 * Push-side layout whose URL event carries a string and a bool in TwoParamEventArgs.
 */
using System;
using VZUtils;

namespace NortaRix.ThirdStreamPlugin2.Interface;

public interface IPushPluginLayout : IPluginLayout, IAgentHolder, IDisposable
{
    /// <summary>
    /// 当前页面可推的地址有改动
    /// </summary>
    event EventHandler<TwoParamEventArgs<string, bool>>? OnUrlChanged;
}
