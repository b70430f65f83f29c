/*
 * Turns objects into UTF-8 JSON bytes and back using Newtonsoft.Json, so both ends must agree on
 * the type being read.
 */
using Newtonsoft.Json;

using System.Text;

namespace NortaRix.IPC.Serializer
{
    public class JsonSerializaer : ISerializer
    {
        public byte[] ToBuffer<T>(T obj) where T : class
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(json);
        }

        public T ToObject<T>(byte[] buffer) where T : class
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(buffer));
        }
    }
}
