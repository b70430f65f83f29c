/*
 * Describes one packaged item: its identity (no, ext, type, group, name), its author, how it was
 * obtained and priced, its expiry and use-count limits, its source uri and spare data. HeadInfoEx
 * turns it to and from UTF-8 JSON, and the source classes name the content they save by joining no
 * and ext.
 */
using Newtonsoft.Json;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public partial class HeadInfo
    {
        /// <summary>
        /// 编号
        ///  </summary>
        public string no { get; set; }

        /// <summary>
        /// 文件拓展名
        ///  </summary>
        public string ext { get; set; }


        /// <summary>
        /// 字幕类型
        ///  </summary>
        public PKGSourceType type { get; set; }

        /// <summary>
        /// 分组
        ///  </summary>
        public string group { get; set; }

        /// <summary>
        /// 字幕名称
        ///  </summary>
        public string name { get; set; }

        /// <summary>
        /// 作者id
        ///  </summary>
        public string authorId { get; set; }

        /// <summary>
        /// 作者
        ///  </summary>
        public string author { get; set; }

        /// <summary>
        /// 获取方式
        ///  </summary>
        public GetMode getMode { get; set; }

        /// <summary>
        /// 成交价格
        ///  </summary>
        public decimal price { get; set; }

        /// <summary>
        /// 过期方式
        ///  </summary>
        public ExpireMode expireMode { get; set; }

        /// <summary>
        /// 绑定uid
        ///  </summary>
        public string bindingUid { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public long uploadTime { get; set; }

        /// <summary>
        /// 下载时间
        /// </summary>
        public long downTime { get; set; }

        /// <summary>
        /// Has no doc comment; ToString prints it with the valid-time label, between downTime and
        /// expireTime.
        /// </summary>
        public long validTime { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public long expireTime { get; set; }


        /// <summary>
        /// 使用次数
        /// </summary>
        public int useCount { get; set; }

        /// <summary>
        /// 可使用次数
        /// </summary>
        public int maxUseCount { get; set; }


        /// <summary>
        /// 来源
        /// </summary>
        public string uri { get; set; }

        /// <summary>
        /// 预留
        /// </summary>
        public string extraData { get; set; }

        /// <summary>
        /// Delegates to the generic Clone&lt;HeadInfo&gt; extension from VZUtils, typed so that
        /// callers get a HeadInfo back without casting.
        /// </summary>
        public HeadInfo Clone()
        {
            return this.Clone<HeadInfo>();
        }

        /// <summary>
        /// Builds a multi-line text: a header line, then one labelled line per value. Placeholders
        /// {0} to {16} map in order to the seventeen arguments, so adding a field means adding a
        /// label line and an argument at the matching index. ext and uploadTime are not printed.
        /// For example, no "7" gives the first value line 编号:7.
        /// </summary>
        public override string ToString()
        {
            return string.Format("读取信息如下：\n" +
                                                  "编号:{0}\n" +
                                                  "类型:{1}\n" +
                                                  "所属分组:{2}\n" +
                                                  "字幕名称:{3}\n" +
                                                  "作者id:{4}\n" +
                                                  "作者:{5}\n" +
                                                  "获取方式:{6}\n" +
                                                  "价格:{7}\n" +
                                                  "过期方式:{8}\n" +
                                                  "绑定的用户id:{9}\n" +
                                                  "下载时间:{10}\n" +
                                                  "有效时间:{11}\n" +
                                                  "过期时间:{12}\n" +
                                                  "使用次数:{13}\n" +
                                                  "最大使用次数:{14}\n" +
           "来源:{15}\n" +
           "预留:{16}\n", no, type, group, name, authorId, author, getMode, price, expireMode, bindingUid,
           downTime, validTime, expireTime, useCount, maxUseCount, uri, extraData);
        }
    }
}
