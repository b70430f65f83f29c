/*
 * Server end of a connection: gives the base class the pipe name plus the same name with "_1"
 * appended, and builds a PipeServerEx on them.
 */
using NortaRix.IPC.Serializer;

namespace NortaRix.IPC
{
    public class Server : BaseConnection
    {
        public Server(string pipeName) :
            base(pipeName, $"{pipeName}_1")
        {

        }

        public void StartListen()
        {
            Start();
        }

        protected override void CreatePipe()
        {
            pipeEx = new PipeServerEx(ReadPipeName, WritePipeName, tokenSource);
        }
    }
}
