/*
 * Header metadata kept inside each decrypted title file, stored as UTF-8 JSON through
 * Newtonsoft.Json; the extension methods convert between the object and those bytes.
 */
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace TaldeFen
{
    public class HeadInfo
    {
        public string no { get; set; }
        public TitleType titleType { get; set; }
        public string group { get; set; }
        public string name { get; set; }
        public string authorId { get; set; }
        public string author { get; set; }
        public string bindingUid { get; set; }
        public string extraData { get; set; }

        public override string ToString()
        {
            return string.Format(@"读取信息如下：
编号:{0}
字幕类型:{1}
字幕所属分组:{2}
字幕名称:{3}
作者id:{4}
作者:{5}
绑定的用户id:{6}
预留:{7}
", no, titleType, group, name, authorId, author, bindingUid, extraData);
        }
    }

    internal static class HeadInfoEx
    {
        public static byte[] ToBytes(this HeadInfo titleEncryption)
        {
            // Json.NET writes titleType as its numeric enum value by default, so reordering
            // TitleType members changes how existing headers decode.
            var json = JsonConvert.SerializeObject(titleEncryption);
            return Encoding.UTF8.GetBytes(json);
        }

        public static HeadInfo ToHead(this Stream stream)
        {
            // This rewinds and reads the whole stream, so the stream must hold exactly the header
            // bytes, such as the head slice cut in NortaRixTitleFile.
            stream.Position = 0;
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            var json = Encoding.UTF8.GetString(bytes);
            var t = JsonConvert.DeserializeObject<HeadInfo>(json);
            return t;
        }

    }
}
