/*
 * Connects the JSON-to-table conversion to the NortaRix data source base class. The text is read
 * from a file or fetched from the source's URI, cut down to its data array when there is one,
 * turned into a DataTable by JsonTable.Build and cached. The file-change and URI-change callbacks
 * reread the text, and only when it differs do they clear the cache and raise the content-update
 * event, so GetTable rebuilds on its next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NortaRix
{
    [NortaRixDataSourceAttribute("Json", true, 3)]
    public class JsonNortaRixDataSource : NortaRixDataSourceFileChange
    {
        /// <summary>
        /// GetTable returns this same instance on each call until a change callback clears it.
        /// </summary>
        DataTable lastJsonTable = null;

        public bool RowAsCol  
        {
            get 
            {
                // Reads the RowAsCol setting offered by GetSettingElements. A missing cfg or key
                // means false, and a value that bool.Parse cannot read throws.
                return cfg != null && cfg.ContainsKey("RowAsCol") && bool.Parse(cfg["RowAsCol"].ToString());
            }
        }

        public JsonNortaRixDataSource(int loopTimeMS) : base(loopTimeMS) { }

        /// <summary>
        /// The last text read by a change callback. While it is empty, GetTable rereads the source
        /// and rebuilds the table on every call.
        /// </summary>
        string json = "";
        public override void Destory()
        {
        }
        public override string GetOpenFileFilter()
        {
            return "json文件|*.json;*.txt";
        }
        public override List<NortaRixDataSourceSettingElement> GetSettingElements()
        {
            var list = new List<NortaRixDataSourceSettingElement>();

            var element = new NortaRixDataSourceSettingElement("");
            element.controlList = new List<NortaRixDataSourceSettingControl>();
            element.controlList.Add(new NortaRixDataSourceSettingControl("RowAsCol", "将行转换为列", NortaRixDataSourceSettingControl.NortaRixDataSourceSettingControlType.Bool));
            list.Add(element);

            return list;
        }
        /// <summary>
        /// Any failure, including no URI, a failed read or invalid JSON, gives an empty string. A
        /// top-level object with an array under data is cut down to that array, so
        /// {"data":[...],"total":5} yields only the array text; other JSON is returned unchanged.
        /// </summary>
        public string ReadJson()
        {
            try
            {
                var uri = GetUri();
                if (uri == null)
                {
                    return "";
                }

                string data = "";
                if (uri.IsFile)
                {
                    data = File.ReadAllText(uri.LocalPath, System.Text.Encoding.UTF8);
                }
                else
                {
                    data = DoGet(uri.ToString());
                }
                JObject jobject = JsonConvert.DeserializeObject(data) as JObject;
                if (jobject != null)
                {
                    if (jobject["data"] != null && jobject["data"] is JArray)
                    {
                        data = jobject["data"].ToString();
                    }
                }
                return data;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// The name argument is not used, since GetTableNameList offers one table. A failure goes
        /// to OnError, and the table assigned so far is returned; that is a new empty table when
        /// Build throws, as it does on empty text.
        /// </summary>
        public override DataTable GetTable(string name)
        {
            DataTable dt = new DataTable();
            var uri = GetUri();
            try
            {
                string data = json;
                if (string.IsNullOrEmpty(data))
                {
                    data = ReadJson();
                    lastJsonTable = null;
                }

                if (lastJsonTable == null)
                {
                    lastJsonTable = global::JsonNortaRixDataSource.JsonTable.Build(data);
                }

                if (lastJsonTable != null)
                {
                    dt = lastJsonTable;
                }
                else
                {
                    dt = null;
                }

                if (RowAsCol && dt.Rows.Count > 0)
                {
                    return this.TransRowAsCol(dt, true);
                }

                return dt;
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            return dt;
        }

        protected override void OnFileChanged(bool isUriChanged, string path)
        {
            var data = ReadJson();
            if (json != data)
            {
                // json and the cache are updated before the event, so a handler that calls
                // GetTable at once sees the new table.
                this.lastJsonTable = null;
                json = data;
                OnTableContentUpdate();
            }
        }

        protected override void OnUriChanged(Uri uri)
        {
            var data = ReadJson();
            if (json != data)
            {
                this.lastJsonTable = null;
                json = data;
                OnTableContentUpdate();
            }
        }

        public override List<string> GetTableNameList()
        {
            return new List<string> { "默认" };
        }
    }
}
