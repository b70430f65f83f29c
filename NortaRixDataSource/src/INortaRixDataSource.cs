/*
 * Declares what a data source offers: configuration by URI and key-value settings, table names,
 * DataTable lookup by name, a change callback, UI setting descriptors, a polling interval and a
 * file-dialog filter.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace NortaRix
{
    public interface INortaRixDataSource
    {
        void Configure(Uri uri);
        void Configure(Dictionary<string, object> cfg);
        void Configure(Uri uri, Dictionary<string, object> cfg);

        Uri GetUri();

        List<string> GetTableNameList();

        DataTable GetTable(string name);

        Dictionary<string, object> GetConfigs();

        object GetConfigByName(string name);

        void SetCallback(NortaRixDataSourceEventHandler callback);

        List<NortaRixDataSourceSettingElement> GetSettingElements();
        void UpdateLoopTimeMS(int val);
        string GetOpenFileFilter();
    }
}
