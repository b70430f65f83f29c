/*
 * Enumerations for title expiry, acquisition mode, and the content kind recorded in the header,
 * which selects the title source.
 */
using System;

namespace TaldeFen
{
    public enum ExpireMode
    {
        /// <summary>
        /// 有效期时间结束时字幕过期
        /// </summary>
        DateTime,
        /// <summary>
        /// 使用次数结束时字幕过期
        /// </summary>
        NumberOfUse
    }

    public enum TitleType
    {
        XAML,
        GT,
        VirtualSet,
        DLL
    }

    public enum GetMode
    {
        Free,
        Pay
    }

}
