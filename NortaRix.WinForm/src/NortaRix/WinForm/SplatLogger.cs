using System;
using System.ComponentModel;
using Splat;

namespace NortaRix.WinForm;

/// <summary>
/// 枚不同类型之间的转换，以相同的枚举值进行转换
/// </summary>
internal static class LogLevelTypeConvertExtension
{
    /// <summary>
    /// 转换为 <see cref="LogLevelType"/> 类型
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public static LogLevelType ToLogLevelType(this LogLevel level)
    {
        // A plain numeric cast that assumes LogLevelType uses the same underlying values as
        // Splat's LogLevel. If the numbering differs, messages are written at the wrong level
        // without any error.
        return (LogLevelType)level;
    }
}

/// <summary>
/// 带有 Splat 日志接口的日志记录器
/// </summary>
public class SplatLogger : ILogger
{
    /// <summary>
    /// 全局日志接口
    /// </summary>
    public static LoggerInterface? LoggerInterface { get; set; }

    /// <summary>
    /// 使用指定的日志级别
    /// </summary>
    public LogLevel Level => LogLevel.Debug;

    /// <summary>
    /// 写入日志
    /// </summary>
    /// <param name="message">日志消息</param>
    /// <param name="logLevel">日志级别</param>
    public void Write([Localizable(false)] string message, LogLevel logLevel) => LoggerInterface?.Write(message, logLevel.ToLogLevelType());

    /// <summary>
    /// 写入日志
    /// </summary>
    /// <param name="exception">异常</param>
    /// <param name="message">日志消息</param>
    /// <param name="logLevel">日志级别</param>
    public void Write(Exception exception, [Localizable(false)] string message, LogLevel logLevel) => LoggerInterface?.Write(exception, message, logLevel.ToLogLevelType());

    /// <summary>
    /// 写入日志
    /// </summary>
    /// <param name="message">日志消息</param>
    /// <param name="type">类型</param>
    /// <param name="logLevel">日志级别</param>
    public void Write([Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel) => LoggerInterface?.Write(message, type, logLevel.ToLogLevelType());

    /// <summary>
    /// 写入日志
    /// </summary>
    /// <param name="exception">异常</param>
    /// <param name="message">日志消息</param>
    /// <param name="type">类型</param>
    /// <param name="logLevel">日志级别</param>
    public void Write(Exception exception, [Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel) => LoggerInterface?.Write(exception, message, type, logLevel.ToLogLevelType());
}
