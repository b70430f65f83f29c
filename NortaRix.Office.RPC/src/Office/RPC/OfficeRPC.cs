/*
 * Declares the two call contracts carried over the pipes, one for each direction: IOfficeEvent for
 * load progress and error messages, and IOfficeOperation for initializing from InitData and
 * querying pages.
 */
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace NortaRix.Office.RPC
{
    public interface IOfficeEvent
    {
        void LoadStart();
        void LoadEnd();
        void OnError(string msg);
    }

    public interface IOfficeOperation
    {
        void Initialization(InitData data);
        Task<string> GetPageAsync(int index);
        Task<List<string>> GetAllPageFullPathAsync();
        Task<int> GetPageCountAsync();
    }

    public class InitData
    {
        public string filePath { get; set; }
        public string folder { get; set; }
        public string prefix { get; set; }
    }
}
