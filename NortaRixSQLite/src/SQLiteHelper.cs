/*
 * Wraps a SqlSugar client over SQLite files and exposes generic query, paging, insert, update,
 * delete and upsert helpers. The client is built on first use of db: it registers the main file
 * plus one sibling file per distinct VZTenant name among the given types, creates the databases
 * and tables, and hooks SQL logging. Each helper goes through GetConncect, which takes the tenant
 * connection when T carries VZTenant and the main one otherwise, and works on a copy of it.
 * CreateConfig maps the VZ column and table attributes onto SqlSugar's entity metadata. Dispose
 * releases the client only if it was built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SqlSugar;

namespace NortaRix.SQLite
{
    /// <summary>
    /// https://www.donet5.com/Home/Doc?typeId=1237
    /// </summary>
    public sealed class SQLiteHelper : IDisposable
    {
        /// <summary>
        /// The constructor touches no file; creation runs once on first access, and Lazy&lt;T&gt;
        /// in its default mode caches an exception from the factory and rethrows it on every later
        /// access.
        /// </summary>
        private readonly Lazy<SqlSugarClient> dbLazy;
        public SqlSugarClient db => dbLazy.Value;
        /// <summary>
        /// Held weakly so the helper does not keep the log target alive; logging just stops once
        /// the target has been collected.
        /// </summary>
        public WeakReference<Action<string>>? LogActionRef { get; private set; }

        /// <summary>
        /// types decides both which tables are created and which tenant files exist; with an empty
        /// list only the main database is created.
        /// </summary>
        public SQLiteHelper(string dbPath, WeakReference<Action<string>>? logActionRef, List<Type> types)
        {
            LogActionRef = logActionRef;
            dbLazy = new Lazy<SqlSugarClient>(() =>
            {
                // The main database, named after its file, and beside it one database per [VZTenant]
                // name of the types, named after it, which GetConncect switches to.
                var mainId = Path.GetFileNameWithoutExtension(dbPath);
                // The main config is added first, so it is the default connection and Skip(1)
                // below yields only tenant configs.
                var configs = new List<ConnectionConfig> { CreateConfig(dbPath, mainId) };
                // With dbPath "/x/data.db" and two types tagged [VZTenant("logs")], Distinct
                // leaves one extra config "logs" at "/x/logs.db"; a tenant name equal to "data" is
                // dropped and so stays on the main database.
                configs.AddRange(types.Select(t => t.GetCustomAttribute<VZTenantAttribute>()?.Name).Where(n => n != null && n != mainId).Distinct()
                    .Select(n => CreateConfig(Path.Combine(Path.GetDirectoryName(dbPath) ?? "", n + Path.GetExtension(dbPath)), n)));
                var client = new SqlSugarClient(configs);
                // Runs before each statement; GetNativeSql inlines the parameter values so the
                // logged text is the complete SQL.
                client.Aop.OnLogExecuting = (sql, pars) =>
                {
                    if (LogActionRef?.TryGetTarget(out var logAction) ?? false)
                    {
                        var nativeSql = UtilMethods.GetNativeSql(sql, pars);
                        logAction(nativeSql);
                    }
                };
                // Runs on the default connection, which is the main file.
                client.DbMaintenance.CreateDatabase();//创建数据库

                if (types.Count > 0)
                {
                    // Creates or updates tables on the main connection; each tenant database then
                    // gets only the types whose VZTenant name equals its ConfigId.
                    client.CodeFirst.InitTables(types.ToArray());//生成表
                    foreach (var tenant in configs.Skip(1))
                    {
                        var tenantDb = client.GetConnection(tenant.ConfigId);
                        tenantDb.DbMaintenance.CreateDatabase();
                        // ConfigId is typed as object, so it is cast to string before comparing it
                        // with the attribute name.
                        tenantDb.CodeFirst.InitTables(types.Where(t => t.GetCustomAttribute<VZTenantAttribute>()?.Name == (string)tenant.ConfigId).ToArray());
                    }
                }
                return client;
            });
        }

        /// <summary>
        /// Create a SqlSugar config from a database path.
        /// The path will be prepended by "DataSource="
        /// </summary>
        /// <param name="dbPath"></param>
        private static ConnectionConfig CreateConfig(string dbPath, string configId)
        {
            // IsAutoCloseConnection makes SqlSugar open and close the connection around each
            // command.
            return new ConnectionConfig()
            {
                ConfigId = configId,
                ConnectionString = ($"DataSource={dbPath}"),
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
                ConfigureExternalServices = new ConfigureExternalServices()
                {
                    EntityService = (property, column) =>
                    {
                        var attributes = property.GetCustomAttributes(true);
                        if (attributes is not null && attributes.Count() > 0)
                        {
                            foreach (var attr in attributes)
                            {
                                // The first VZColumn or VZIgnoreColumns found decides the column
                                // and returns, so such a property never reaches the Nullable<>
                                // check below.
                                if (attr is VZColumnAttribute vzColumn)
                                {
                                    column.IsPrimarykey = vzColumn.IsPrimary;
                                    column.DbColumnName = vzColumn.Name;
                                    // A primary key is never nullable: IsPrimary = true with
                                    // IsNullable = true still gives IsNullable false.
                                    column.IsNullable = !vzColumn.IsPrimary && vzColumn.IsNullable;
                                    return;
                                }
                                if (attr is VZIgnoreColumns)
                                {
                                    column.IsIgnore = true;
                                    return;
                                }
                            }
                        }
                        // Without those attributes an int? property becomes a nullable column,
                        // while a plain int keeps SqlSugar's own setting.
                        if (!column.IsPrimarykey && property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            column.IsNullable = true;
                        }
                    },
                    EntityNameService = (type, entity) =>
                    {
                        var attributes = type.GetCustomAttributes(true);
                        if (attributes is not null && attributes.Count() > 0)
                        {
                            foreach (var attr in attributes)
                            {
                                if (attr is VZTableAttribute vzTable)
                                {
                                    // Without VZTable the table keeps the name SqlSugar chose for
                                    // the type.
                                    entity.DbTableName = vzTable.Name;
                                }
                            }
                        }
                    }
                }
            };
        }

        #region Linq.Expression
        /// <summary>
        /// 分组
        /// </summary>
        public List<T> Group<T>(System.Linq.Expressions.Expression<Func<T, object>> exp
            , System.Linq.Expressions.Expression<Func<T, bool>>? exp2)
        {
            // exp2 is optional; when it is null no condition is added to the grouped query.
            var query = db.GetConncect<T>().Queryable<T>().GroupBy(exp);
            if (exp2 != null)
            {
                query = query.Where(exp2);
            }
            var list = query.ToList();
            return list;
        }

        /// <summary>
        /// 查询数量
        /// </summary>
        public int Count<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp)
        {
            var count = db.GetConncect<T>().Queryable<T>().Count(exp);
            return count;
        }
        /// <summary>
        /// 查询最大
        /// </summary>
        public bool Max<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp)
        {
            return db.GetConncect<T>().Queryable<T>().Max(exp);
        }

        /// <summary>
        /// 根据条件排序后查询一条记录
        /// </summary>
        public T FirstAfterOrderBy<T>(System.Linq.Expressions.Expression<Func<T, object>> exp, bool isAsc
            , System.Linq.Expressions.Expression<Func<T, bool>> exp2)
        {
            // isAsc true sorts ascending and false descending before the first row matching exp2
            // is taken.
            var obj = db.GetConncect<T>().Queryable<T>()
                .OrderBy(exp, isAsc ? OrderByType.Asc : OrderByType.Desc)
                .First(exp2);
            return obj;
        }
        public List<T> Select<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp, int pageNum, int pageSize, out long total) where T : class
        {
            // total is assigned up front because an out parameter must be set before any return.
            total = 0;
            int totalCount = 0;
            // With pageNum 2, pageSize 10 and 25 matching rows this returns rows 11 to 20 and
            // totalCount 25.
            List<T> page = db.GetConncect<T>().Queryable<T>().Where(exp).ToPageList(pageNum, pageSize, ref totalCount);
            total = totalCount;
            return page;
        }

        public List<T> FindAll<T>() where T : class
        {
            return db.GetConncect<T>().Queryable<T>().ToList();
        }

        public T? Get<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class
        {
            return db.GetConncect<T>().Queryable<T>().Where(exp).First();
        }

        public List<T> FindAll<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class
        {
            return db.GetConncect<T>().Queryable<T>().Where(exp).ToList();
        }

        public bool Insert<T>(params T[] sources) where T : class, new()
        {
            int ret = db.GetConncect<T>().Insertable(sources).ExecuteCommand();
            // True when at least one row was inserted.
            return ret > 0 ? true : false;
        }

        public bool Delete<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class, new()
        {
            int ret = db.GetConncect<T>().Deleteable<T>().Where(exp).ExecuteCommand();
            return ret > 0 ? true : false;
        }

        public bool Delete<T>(string where) where T : class, new()
        {
            // where is a raw SQL condition text that goes into the DELETE statement as given.
            int ret = db.GetConncect<T>().Deleteable<T>().Where(where).ExecuteCommand();
            return ret > 0 ? true : false;
        }

        public bool Update<T>(T item) where T : class, new()
        {
            // SqlSugar matches the row to update by the entity's primary key.
            int ret = db.GetConncect<T>().Updateable(item).ExecuteCommand();
            return ret > 0 ? true : false;
        }

        public bool Update<T>(object where, System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class, new()
        {
            // where holds the new column values; exp selects the rows.
            int ret = db.GetConncect<T>().Updateable<T>(where).Where(exp).ExecuteCommand();
            return ret > 0 ? true : false;
        }


        #endregion


        #region  Storageable
        /// <summary>
        /// 不存在则添加，存在则修改
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool SaveOrUpdate<T>(T obj) where T : class, new()
        {
            // Storageable inserts or updates depending on whether a row with the same key exists;
            // true when any row was affected.
            int ret = db.GetConncect<T>().Storageable(obj).ExecuteCommand();
            return ret > 0 ? true : false;
        }

        /// <summary>
        /// 不存在则添加，存在则修改
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<bool> SaveOrUpdateAsync<T>(T obj) where T : class, new()
        {
            int ret = await db.GetConncect<T>().Storageable(obj).ExecuteCommandAsync();
            return ret > 0 ? true : false;
        }
        #endregion

        #region  异步
        /// <summary>
        /// 异步删除
        /// </summary>
        public Task<int> DeleteAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> exp) where T : class, new()
        {
            // The async variants return the affected-row count instead of a bool.
            return db.GetConncect<T>().Deleteable<T>().Where(exp).ExecuteCommandAsync();
        }

        /// <summary>
        /// 异步删除
        /// </summary>
        public Task<int> DeleteAsync<T>(string where) where T : class, new()
        {
            return db.GetConncect<T>().Deleteable<T>().Where(where).ExecuteCommandAsync();
        }
        #endregion

        public void Dispose()
        {
            // Checking IsValueCreated keeps Dispose from building the client, and so creating
            // database files, just to dispose it.
            if (dbLazy?.IsValueCreated == true)
            {
                db?.Dispose();
            }
        }
    }
}
