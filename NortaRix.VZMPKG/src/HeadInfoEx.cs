/*
 * Converts a HeadInfo to UTF-8 JSON bytes and back. ToHead rewinds the stream and reads its whole
 * length, so it needs a seekable stream that holds only the header JSON.
 */
using Newtonsoft.Json;
using System.IO;
using System.Text;

namespace NortaRix.VZMPKG
{
    internal static class HeadInfoEx
    {
        public static byte[] ToBytes(this HeadInfo titleEncryption)
        {
            string json = JsonConvert.SerializeObject(titleEncryption);
            return Encoding.UTF8.GetBytes(json);
        }

        public static HeadInfo ToHead(this Stream stream)
        {
            stream.Position = 0;

            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            string json = Encoding.UTF8.GetString(buffer);
            return JsonConvert.DeserializeObject<HeadInfo>(json);
        }
    }
}
