/*
 * Abstracts a web request that returns text or a stream, given URL, headers, parameters, method,
 * an exception flag and a timeout.
 */
using System.Collections.Generic;
using System.IO;

namespace NortaRix {
  public interface INortaRixDataSourceWebRquest {
    string DoRequestString(string url, Dictionary<string, string> headers, Dictionary<string, string> param, string method, bool thorwException, int timeout);
    Stream DoRequestStream(string url, Dictionary<string, string> headers, Dictionary<string, string> param, string method, bool thorwException, int timeout);
  }
}
