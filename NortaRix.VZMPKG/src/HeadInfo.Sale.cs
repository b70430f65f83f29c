/*
 * Defines the package head record and the enums it uses for getting mode, expiry mode and source
 * type. VZMPKGFile turns a HeadInfo into bytes with ToBytes, encrypts them, and stores them
 * between the type field and the content. It rebuilds the record with ToHead whenever the head is
 * read. VZMPKGFile also reads the head's type, no and expireMode members to pick a material
 * source, name the extraction folder and report trial mode.
 */
using System;
using System.IO;

namespace NortaRix.VZMPKG
{
    /// <summary>
    /// 获取类型：免费或售卖
    /// </summary>
    public enum GetMode
    {        
        /// <summary>
        /// 免费模式
        /// </summary>
        Free,
        /// <summary>
        /// 付费模式
        /// </summary>
        Pay
    }

    /// <summary>
    /// 失效模式
    /// </summary>
    public enum ExpireMode
    {        
        /// <summary>
        /// 限时使用，以时间为限
        /// </summary>
        DateTime,
        /// <summary>
        /// 限次使用
        /// </summary>
        NumberOfUse,
        /// <summary>
        /// 试用模式
        /// </summary>
        Trial
    }

    /// <summary>
    /// Each member's numeric value is written as a 4-byte integer right after the package marker
    /// and read back by VZMPKGFile.GetType, so reordering or inserting members changes how existing
    /// files are read. MaterialSourceFactory gives a material source only to XAML, GT, VirtualSet,
    /// VirtualSet3D and Image; every other member makes it throw.
    /// </summary>
    public enum PKGSourceType
    {
        XAML,
        GT,   
        VirtualSet,
        Image,
        PPT,
        Video,
        Audio,
        LUT,
        VirtualSet3D,
        VirtualSet3DFigure,
        AE,
        Mask,
        MultiImageSource
    }
    /// <summary>
    /// 头部数据
    /// </summary>
    public partial class HeadInfo
    {
        public string uid { get; set; }

        /// <summary>
        /// 标志位
        /// </summary>
        public int flag { get; set; }

        /// <summary>
        /// 内容的物理文件类型
        /// </summary>
        public string ctype { get; set; }

        /// <summary>
        /// 显示模式：1总是显示 2.试用模式
        /// </summary>
        public string showmode { get; set; } = "";

        /// <summary>
        /// 租赁的全部次数
        /// </summary>
        public int epnum { get; set; }

        /// <summary>
        /// 获取方式
        /// </summary>
        public GetMode getmode { get; set; } = GetMode.Pay;

        public long epdate { get; set; }

        /// <summary>
        /// 失效时间设置
        /// </summary>
        public long setepdate { get; set; } = 0;
        public int behinduse { get; set; } = 0;
        public long effecttime { get; set; } = 0;
        public long effectnum { get; set; } = 0;

        public long addeptime { get; set; } = 0;

        public string serverno { get; set; } = "";
        public string resno { get; set; } = "";

        public int bject { get; set; } = 0;
        public int buy { get; set; } = 0;

        public string artist { get; set; } = "";

        public int licenptime { get; set; } = 0;
        public string licentype { get; set; } = "";

        public int licenseescount { get; set; } = 0;

        public int licencount { get; set; } = 0;

        public string supplyid { get; set; } = "";

        public string image916format { get; set; } = "";
        public string image169format { get; set; } = "";

        public long duration { get; set; }

        /// <summary>
        /// This is a string field on the head; the image bytes returned by VZMPKGFile.Thumbnail
        /// come from the material source instead.
        /// </summary>
        public string thumbnail { get; set; } = "";
    }

    
}
