/*
 * Implements the shared part of a data source. It stores the URI and config and remembers the last
 * table-name list and per-table column lists. It compares fresh values against these and notifies
 * the callback only on a change. Registering a non-null callback starts a System.Timers.Timer that
 * calls the subclass's onLoop every loopTimeMS. Registering null clears the callback, stops the
 * timer and calls Destory. Each notification takes a read lock and each callback swap a write
 * lock, both with a 5000 ms timeout; on timeout the step is silently skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;

namespace NortaRix
{
    /// <summary>
    /// 获取数据根
    /// </summary>
    public abstract class NortaRixDataSourceBase : INortaRixDataSource
    {
        /// <summary>
        /// Read when SetCallback creates the timer, so a value set beforehand applies from the
        /// first tick.
        /// </summary>
        protected int loopTimeMS = 1000;


        private int lockTimeout = 5000;


        /// <summary>
        /// 行的后缀名（需要转换）
        /// </summary>
        protected const string ROW_SUFFIX = "行";
        /// <summary>
        /// 列的后缀名（需要转换）
        /// </summary>
        protected const string COLUMN_SUFFIX = "列";

        /// <summary>
        /// Last table-name list sent to the callback. The base GetTableNameList returns this same
        /// list, so unless a subclass overrides it, the comparison in OnTableNamesUpdate finds no
        /// difference.
        /// </summary>
        protected List<string> tableNameList = new List<string>();
        /// <summary>
        /// Column names last reported, keyed by table name; a table missing here counts as changed.
        /// </summary>
        protected Dictionary<string, List<string>> tableColumnDict = new Dictionary<string, List<string>>();
        private Uri uri;
        protected Dictionary<string, object> cfg;
        private System.Timers.Timer timer;
        protected NortaRixDataSourceEventHandler callback;
        protected ReaderWriterLockSlim callbackRWLock;

        public NortaRixDataSourceBase()
        {
            callbackRWLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            cfg = new Dictionary<string, object>();
        }
        /// <summary>
        /// Shared by all instances; when it is null, DoGet returns null without sending anything.
        /// </summary>
        public static INortaRixDataSourceWebRquest WebReq { get; set; }

        [Obsolete]
        public void Configure(Uri uri)
        {
            this.uri = uri;
        }
        [Obsolete]
        public void Configure(Dictionary<string, object> cfg)
        {
            // Unlike the three-argument overload, this skips onConfigure and always runs all three
            // update checks.
            this.cfg = cfg;
            OnTableNamesUpdate(false);
            OnTableColumnNameUpdate(false);
            OnTableContentUpdate();
        }

        public void Configure(Uri uri, Dictionary<string, object> cfg)
        {
            var _old = this.uri;
            this.uri = uri;
            // Uri's != compares by value, so an equal URI held in a new instance counts as
            // unchanged.
            bool _isUriChanged = _old != this.uri;

            this.cfg = cfg;
            // Runs before the update checks so a subclass can rebuild its state from the new cfg
            // first.
            onConfigure();
            // Update checks run here only for an unchanged URI, and they pass isUriChanged as
            // false.
            if (!_isUriChanged)
            {
                OnTableNamesUpdate(false);
                OnTableColumnNameUpdate(false);
                OnTableContentUpdate();
            }
        }

        public Uri GetUri()
        {
            return this.uri;
        }

        public virtual List<string> GetTableNameList()
        {
            return tableNameList;
        }

        public Dictionary<string, object> GetConfigs()
        {
            return cfg;
        }
        public object GetConfigByName(string name)
        {
            if (cfg != null && cfg.ContainsKey(name))
            {
                return cfg[name];
            }
            return null;
        }

        public abstract DataTable GetTable(string name);

        protected void OnError(Exception ex)
        {
            if (callback == null)
            {
                return;
            }
            if (callbackRWLock.TryEnterReadLock(lockTimeout))
            {
                try
                {
                    callback.OnError(ex);
                }
                finally
                {
                    callbackRWLock.ExitReadLock();
                }
            }
        }


        protected void OnTableNamesUpdate(bool isUriChanged)
        {
            if (callback == null)
            {
                return;
            }
            List<string> newList = GetTableNameList();
            List<string> removedList;
            List<string> addedList;
            // Example: old [A,B] and new [B,C] give added [C], removed [A] and isDiff true. [A,B]
            // against [B,A] counts as equal, because Except compares as sets.
            var isDiff = NortaRixDataSourceUtil.ListDiff(this.tableNameList, newList, out addedList, out removedList);
            // A changed URI forces the notification even when the names are identical.
            if (isDiff || isUriChanged)
            {
                // The list is replaced even if the read lock below then times out, so that change
                // is never reported.
                this.tableNameList = newList;
                if (callbackRWLock.TryEnterReadLock(lockTimeout))
                {
                    try
                    {
                        callback.OnTableNamesChanged(isUriChanged, this.tableNameList);
                    }
                    finally
                    {
                        callbackRWLock.ExitReadLock();
                    }
                }
            }
        }

        protected void OnTableColumnNameUpdate(bool isUriChanged)
        {
            if (callback ==null)
            {
                return;
            }
            foreach (var tableName in this.tableNameList)
            {
                // Column names are read fresh from GetTable for every stored table name, so the
                // name list must be current first, as the update order in Configure ensures.
                var newColList = GetTable(tableName).Columns.Cast<DataColumn>().Select(col => col.ColumnName).ToList();
                var isDiff = !this.tableColumnDict.ContainsKey(tableName);
                if (!isDiff)
                {
                    var mainColList = this.tableColumnDict[tableName];
                    // Only added or removed names count, so reordered columns are not reported.
                    isDiff = NortaRixDataSourceUtil.ListDiff(mainColList, newColList, out _, out _);
                }
                if (isDiff)
                {
                    if (this.tableColumnDict.ContainsKey(tableName))
                    {
                        this.tableColumnDict[tableName] = newColList;
                    }
                    else
                    {
                        this.tableColumnDict.Add(tableName, newColList);
                    }
                    if (callbackRWLock.TryEnterReadLock(lockTimeout))
                    {
                        try
                        {
                            callback.OnTableColumnNameChanged(isUriChanged, tableName, newColList);
                        }
                        finally
                        {
                            callbackRWLock.ExitReadLock();
                        }
                    }
                }
            }
        }

        protected void OnTableContentUpdate()
        {
            if (callback == null)
            {
                return;
            }
            if (callbackRWLock.TryEnterReadLock(lockTimeout))
            {
                try
                {
                    callback.OnTableContentChanged();
                }
                finally
                {
                    callbackRWLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// A non-null callback is stored only when none is set. A second one while one is active is
        /// ignored, so switching callbacks needs a null call first.
        /// </summary>
        public virtual void SetCallback(NortaRixDataSourceEventHandler callback)
        {
            if (callback == null)
            {
                if (callbackRWLock.TryEnterWriteLock(lockTimeout))
                {
                    this.callback = null;
                    callbackRWLock.ExitWriteLock();
                }
                if (this.timer != null)
                {
                    this.timer.Stop();
                }
                this.timer = null;
                
                Destory();
            }
            else
            {
                if (this.callback == null)
                {
                    if (callbackRWLock.TryEnterWriteLock(lockTimeout))
                    {
                        this.callback = callback;
                        callbackRWLock.ExitWriteLock();
                    }
                    this.timer = new System.Timers.Timer(loopTimeMS);
                    this.timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
                    {
                        onLoop();
                    };
                    // AutoReset defaults to true, so onLoop repeats on thread-pool threads. A loop
                    // longer than the interval can overlap the next one.
                    this.timer.Stop();
                    this.timer.Start();
                }
            }
        } 

        public abstract void Destory();

        public abstract void onLoop();

        /// <summary>
        /// The value is always saved for the next timer. A live timer is changed only if its
        /// interval differs and it is running; a stopped timer keeps its old interval.
        /// </summary>
        public void UpdateLoopTimeMS(int val)
        {
            this.loopTimeMS = val;
            if (this.timer == null)
            {
                return;
            }
            if (this.timer.Interval == val)
            {
                return;
            }
            if (this.timer.Enabled)
            {
                this.timer.Stop();
                this.timer.Interval = val;
                this.timer.Start();
            }
        }

        /// <summary>
        /// Flattens a table into one row, with cell (i, j) going to column i*columnCount+j. A
        /// column is named by its letter suffix, or by the source name when isFirstRowHeader is
        /// set, plus the 1-based row number. Example: two columns and two rows without the header
        /// flag give A1, B1, A2, B2.
        /// </summary>
        public DataTable TransRowAsCol(DataTable inputTable, bool isFirstRowHeader)
        {
            DataTable retVal = new DataTable();
            var columnNames = new List<string>();
            var columns = inputTable.Columns;
            var rowCount = inputTable.Rows.Count;
            foreach (DataColumn col in columns)
            {
                columnNames.Add(col.ColumnName);
            }
            List<string> suffixList = GetColumnNameSuffix(columnNames.Count);
            #region 为新指定table创建列
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnNames.Count; j++)
                {
                    var colName = columnNames[j];
                    var colVal = "";
                    var rowRelative = (isFirstRowHeader ? colName : COLUMN_SUFFIX);
                    colVal = (isFirstRowHeader ? colName : suffixList[j]) + (i + 1).ToString();
                    retVal.Columns.Add(colVal);
                }
            }
            #endregion
            #region 为新指定table插入数据
            // One row is added after filling, even for an empty input, which yields a table with
            // no columns and one row.
            var newRow = retVal.NewRow();
            for (int i = 0; i < inputTable.Rows.Count; i++)
            {
                DataRow row = inputTable.Rows[i];
                for (int j = 0; j < inputTable.Columns.Count; j++)
                {
                    var val = row[j];
                    var suffix = "";
                    // DBNull cells are not null; they go through ToString, which gives an empty
                    // string.
                    if (val == null)
                    {
                        suffix = "";
                    }
                    else
                    {
                        suffix = val.ToString();
                    }

                    newRow[(i * inputTable.Columns.Count) + j] = suffix;
                }
            }
            retVal.Rows.Add(newRow);
            #endregion
            return retVal;
        }

        protected List<string> GetColumnNameSuffix(int count)
        {
            var retVal = new List<string>();
            for (int i = 0; i < count; i++)
            {
                retVal.Add(GetSingleColumnNameSuffix(i));
            }
            return retVal;
        }
        /// <summary>
        /// Repeats a single letter: 0 gives A, 25 gives Z, 26 gives AA, 27 gives BB and 52 gives
        /// AAA.
        /// </summary>
        protected string GetSingleColumnNameSuffix(int i)
        {
            int asciiBase = 'A';
            StringBuilder sb = new StringBuilder();
            int num = i / 26;
            char chr = (char)((i % 26) + asciiBase);
            for (int j = 0; j <= num; j++)
            {
                sb.Append(chr);
            }
            return sb.ToString();
        }
        /// <summary>
        /// GET with no headers or parameters, a 3000 timeout and the no-throw flag; what a failure
        /// returns depends on the WebReq implementation.
        /// </summary>
        protected string DoGet(String url)
        {
            return NortaRixDataSourceBase.WebReq?.DoRequestString(url, null, null, "GET", false, 3000);
        }

        public abstract List<NortaRixDataSourceSettingElement> GetSettingElements();

        /// <summary>
        /// Hook called by the three-argument Configure after cfg is stored; empty by default.
        /// </summary>
        protected virtual void onConfigure() { }

        public abstract string GetOpenFileFilter();
    }
}
