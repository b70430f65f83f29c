// Stand-in for SqlSugar (not served): the connection settings and mapping hooks that
// NortaRixSQLite sets. Only SQLite is supported.
using System;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType
    {
        Sqlite
    }

    public enum OrderByType
    {
        Asc,
        Desc
    }

    public class ConnectionConfig
    {
        /// <summary>Names this connection for SqlSugarClient.GetConnection.</summary>
        public object ConfigId { get; set; }
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        /// <summary>Each statement opens and closes its own connection in this stand-in.</summary>
        public bool IsAutoCloseConnection { get; set; }
        public ConfigureExternalServices ConfigureExternalServices { get; set; }
    }

    public class ConfigureExternalServices
    {
        /// <summary>Called once per public property to adjust its column.</summary>
        public Action<PropertyInfo, EntityColumnInfo> EntityService { get; set; }
        /// <summary>Called once per entity type to adjust its table.</summary>
        public Action<Type, EntityInfo> EntityNameService { get; set; }
    }

    public class EntityInfo
    {
        public string DbTableName { get; set; }
    }

    public class EntityColumnInfo
    {
        public bool IsPrimarykey { get; set; }
        public string DbColumnName { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }
}
