/*
 * Callback a data source invokes when table names, a table's column names or its content change,
 * or when an error occurs.
 */
using System;
using System.Collections.Generic;

namespace NortaRix
{
    public interface NortaRixDataSourceEventHandler
    {
        void OnTableNamesChanged(bool isUriChanged, List<string> newTableNameList);
        void OnTableColumnNameChanged(bool isUriChanged, string tableName, List<string> newColumnNameList);
        void OnTableContentChanged();
        void OnError(Exception ex);
    }
}
