/*
 * Turns packet headers and bodies into bytes and back for BaseConnection.
 */
namespace NortaRix.IPC.Serializer
{
    public interface ISerializer
    {
        byte[] ToBuffer<T>(T obj) where T : class;

        T ToObject<T>(byte[] buffer) where T : class;
    }
}
