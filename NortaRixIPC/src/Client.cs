namespace NortaRix.IPC
{
    public class Client : BaseConnection
    {
        /// <summary>
        /// The client reads on pipeName_1 and writes on pipeName, the server's two names swapped.
        /// </summary>
        public Client(string pipeName) :
            base($"{pipeName}_1", pipeName)
        {

        }

        protected override void CreatePipe()
        {
            pipeEx = new PipeClientEx(ReadPipeName, WritePipeName, tokenSource);
        }
    }
}
