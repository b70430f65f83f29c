using System;
using System.Windows.Forms;

namespace NortaRix.WinForm
{
    /// <summary>
    /// 作为流程管道传递的动作处理类型
    /// </summary>
    public sealed class BuilderHandler
    {
        /// <summary>
        /// 发生错误应执行的弱引用动作
        /// </summary>
        public WeakAction<Exception> ErrorAction { get; set; }

        /// <summary>
        /// 点击终止时应执行的弱引用动作
        /// </summary>
        public WeakAction AbortAction { get; set; }

        /// <summary>
        /// 点击确定时应执行的弱引用动作
        /// </summary>
        public WeakAction<object> OKAction { get; set; }

        /// <summary>
        /// 弱引用的动作执行结果
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// 发生的异常实例
        /// </summary>
        public Exception Exception { get; set; }
    }
}
