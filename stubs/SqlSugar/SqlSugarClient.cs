// Stand-in for SqlSugar (not served): a client over SQLite (Microsoft.Data.Sqlite) with the members that
// NortaRixSQLite calls. Tables and columns are mapped by reflection through the configured
// EntityNameService/EntityService; every statement goes to Aop.OnLogExecuting before it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public interface ISqlSugarClient
    {
        QueryableProvider<T> Queryable<T>();
        InsertableProvider<T> Insertable<T>(T[] insertObjs);
        DeleteableProvider<T> Deleteable<T>();
        /// <summary>Updates the row with the entity's primary key.</summary>
        UpdateableProvider<T> Updateable<T>(T updateObj);
        /// <summary>Sets the columns named by the object's properties (or dictionary keys) on the rows Where selects.</summary>
        UpdateableProvider<T> Updateable<T>(object columns);
        /// <summary>Inserts, or updates when a row with the same primary key exists.</summary>
        StorageableProvider<T> Storageable<T>(T data);
    }

    public class AopProvider
    {
        /// <summary>Called with each statement and its parameters before it runs.</summary>
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient client;
        internal DbMaintenanceProvider(SqlSugarClient client) => this.client = client;

        /// <summary>Creates the database file (and its folder) when missing.</summary>
        public bool CreateDatabase()
        {
            var path = new SqliteConnectionStringBuilder(client.Config.ConnectionString).DataSource;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (client.Open())
            {
            }
            return true;
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient client;
        internal CodeFirstProvider(SqlSugarClient client) => this.client = client;

        /// <summary>Creates each type's table when missing and adds the columns it lacks.</summary>
        public void InitTables(params Type[] entityTypes)
        {
            foreach (var type in entityTypes)
            {
                var map = client.Map(type);
                var defs = map.Columns.Select(c => Quote(c.Info.DbColumnName) + " " + SqlType(c.Property.PropertyType)
                    + (c.Info.IsNullable ? "" : " NOT NULL")
                    + (map.Keys.Count == 1 && c.Info.IsPrimarykey ? " PRIMARY KEY" : "")).ToList();
                if (map.Keys.Count > 1)
                {
                    defs.Add("PRIMARY KEY (" + string.Join(", ", map.Keys.Select(k => Quote(k.Info.DbColumnName))) + ")");
                }
                client.Execute("CREATE TABLE IF NOT EXISTS " + Quote(map.Table) + " (" + string.Join(", ", defs) + ")", new List<SugarParameter>());

                var existing = client.ReadColumnNames(map.Table);
                foreach (var c in map.Columns.Where(c => !existing.Contains(c.Info.DbColumnName, StringComparer.OrdinalIgnoreCase)))
                {
                    // SQLite adds a NOT NULL column only with a default: the type's own default value.
                    var valueType = Nullable.GetUnderlyingType(c.Property.PropertyType) ?? c.Property.PropertyType;
                    var sql = "ALTER TABLE " + Quote(map.Table) + " ADD COLUMN " + Quote(c.Info.DbColumnName) + " " + SqlType(valueType);
                    if (!c.Info.IsNullable)
                    {
                        object def = valueType == typeof(string) ? "" : valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
                        sql += " NOT NULL DEFAULT " + UtilMethods.GetNativeSql("@d", new[] { new SugarParameter("@d", SqlSugarClient.ToDb(def)) });
                    }
                    client.Execute(sql, new List<SugarParameter>());
                }
            }
        }

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
            {
                return "INTEGER";
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return "REAL";
            }
            if (type == typeof(decimal))
            {
                return "DECIMAL";
            }
            if (type == typeof(DateTime))
            {
                return "DATETIME";
            }
            if (type == typeof(byte[]))
            {
                return "BLOB";
            }
            return "TEXT";
        }
    }

    public class SqlSugarClient : ISqlSugarClient, IDisposable
    {
        private readonly List<ConnectionConfig> configs;

        public SqlSugarClient(List<ConnectionConfig> configs) : this(configs, configs[0], new AopProvider())
        {
        }

        private SqlSugarClient(List<ConnectionConfig> configs, ConnectionConfig current, AopProvider aop)
        {
            this.configs = configs;
            Config = current;
            Aop = aop;
            DbMaintenance = new DbMaintenanceProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        /// <summary>Shared by every copy and connection taken from this client.</summary>
        public AopProvider Aop { get; }
        public DbMaintenanceProvider DbMaintenance { get; }
        public CodeFirstProvider CodeFirst { get; }
        internal ConnectionConfig Config { get; }

        /// <summary>A new client on the same connection.</summary>
        public SqlSugarClient CopyNew() => new SqlSugarClient(configs, Config, Aop);

        /// <summary>The client of the connection whose ConfigId equals configId; throws when there is none.</summary>
        public SqlSugarClient GetConnection(object configId)
        {
            var config = configs.FirstOrDefault(c => Equals(c.ConfigId, configId));
            if (config == null)
            {
                throw new ArgumentException("No connection with ConfigId " + configId);
            }
            return new SqlSugarClient(configs, config, Aop);
        }

        public QueryableProvider<T> Queryable<T>() => new QueryableProvider<T>(this);
        public InsertableProvider<T> Insertable<T>(T[] insertObjs) => new InsertableProvider<T>(this, insertObjs);
        public DeleteableProvider<T> Deleteable<T>() => new DeleteableProvider<T>(this);
        public UpdateableProvider<T> Updateable<T>(T updateObj) => new UpdateableProvider<T>(this, updateObj, null);
        public UpdateableProvider<T> Updateable<T>(object columns) => new UpdateableProvider<T>(this, default, columns);
        public StorageableProvider<T> Storageable<T>(T data) => new StorageableProvider<T>(this, data);

        /// <summary>Closes the pooled connections of this client's databases.</summary>
        public void Dispose()
        {
            foreach (var config in configs)
            {
                using (var connection = new SqliteConnection(config.ConnectionString))
                {
                    SqliteConnection.ClearPool(connection);
                }
            }
        }

        /// <summary>
        /// Each statement opens a new connection and closes it when done, whatever
        /// IsAutoCloseConnection says. SqlSugar keeps one connection open when that flag is false.
        /// </summary>
        internal SqliteConnection Open()
        {
            var connection = new SqliteConnection(Config.ConnectionString);
            connection.Open();
            return connection;
        }

        private SqliteCommand Command(SqliteConnection connection, string sql, List<SugarParameter> pars)
        {
            Aop.OnLogExecuting?.Invoke(sql, pars.ToArray());
            var cmd = connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in pars)
            {
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        internal int Execute(string sql, List<SugarParameter> pars)
        {
            using (var connection = Open())
            using (var cmd = Command(connection, sql, pars))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal long Scalar(string sql, List<SugarParameter> pars)
        {
            using (var connection = Open())
            using (var cmd = Command(connection, sql, pars))
            {
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        internal List<string> ReadColumnNames(string table)
        {
            var names = new List<string>();
            using (var connection = Open())
            using (var cmd = Command(connection, "PRAGMA table_info(" + CodeFirstProvider.Quote(table) + ")", new List<SugarParameter>()))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(reader.GetOrdinal("name")));
                }
            }
            return names;
        }

        /// <summary>Every row of T's table with its rowid, in rowid order.</summary>
        internal List<KeyValuePair<long, T>> ReadAll<T>()
        {
            var map = Map(typeof(T));
            var rows = new List<KeyValuePair<long, T>>();
            var sql = "SELECT rowid, " + string.Join(", ", map.Columns.Select(c => CodeFirstProvider.Quote(c.Info.DbColumnName)))
                + " FROM " + CodeFirstProvider.Quote(map.Table) + " ORDER BY rowid";
            using (var connection = Open())
            using (var cmd = Command(connection, sql, new List<SugarParameter>()))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object item = Activator.CreateInstance<T>();
                    for (int i = 0; i < map.Columns.Count; i++)
                    {
                        if (!reader.IsDBNull(i + 1))
                        {
                            var property = map.Columns[i].Property;
                            property.SetValue(item, FromDb(reader, i + 1, property.PropertyType));
                        }
                    }
                    rows.Add(new KeyValuePair<long, T>(reader.GetInt64(0), (T)item));
                }
            }
            return rows;
        }

        private static object FromDb(SqliteDataReader reader, int i, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return Enum.ToObject(type, reader.GetInt64(i));
            }
            var getter = typeof(SqliteDataReader).GetMethod(nameof(SqliteDataReader.GetFieldValue)).MakeGenericMethod(type);
            return getter.Invoke(reader, new object[] { i });
        }

        internal static object ToDb(object value) => value != null && value.GetType().IsEnum ? Convert.ToInt64(value) : value;

        internal EntityMap Map(Type type) => EntityMap.Of(type, Config.ConfigureExternalServices);

        /// <summary>"@p0, @p1, …" for the values, added to pars.</summary>
        internal static string Params(List<SugarParameter> pars, IEnumerable<object> values) =>
            string.Join(", ", values.Select(v =>
            {
                var p = new SugarParameter("@p" + pars.Count, ToDb(v));
                pars.Add(p);
                return p.ParameterName;
            }));
    }
}
