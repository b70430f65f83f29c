/*
 * WV2RPCServer serves this on its host object, and WV2RPCClient gets a proxy to call it.
 */
using StreamJsonRpc;
using System.Threading.Tasks;
namespace NortaRix.WebView.RPC
{
    public interface IBrowserEvent
    {
        Task<CreateBrowserData> GetCreateData();

        Task<string> OnBrowserEvent(string eventName, string args);
    }
}
