using System;

namespace ReactiveUI;

/// <summary>
/// 命令扩展
/// </summary>
public static class CommandExtends
{
    /// <summary>
    /// 执行命令
    /// </summary>
    /// <param name="cmd">命令</param>
    /// <param name="arg">参数</param>
    public static void Invoke<TParam, TResult>(this ReactiveCommand<TParam, TResult> cmd, TParam arg = default)
    {
        // Subscribing starts the command. The subscription is left to end when the execution
        // completes, and the result is discarded.
        cmd.Execute(arg).Subscribe();
    }
}
