// Stand-in for SqlSugar (not served): queries, inserts, deletes, updates and upserts on SQLite.
// Expression conditions are not translated to SQL: the rows are read and filtered with the compiled
// lambda, and the matching rows are then changed by rowid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace SqlSugar
{
    public class QueryableProvider<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<Func<T, bool>> wheres = new List<Func<T, bool>>();
        private readonly List<KeyValuePair<Func<T, object>, OrderByType>> orders = new List<KeyValuePair<Func<T, object>, OrderByType>>();
        private Func<T, object> groupBy;

        internal QueryableProvider(SqlSugarClient client) => this.client = client;

        public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(expression.Compile());
            return this;
        }

        /// <summary>One row per key (the first one read), as SQL's GROUP BY without aggregates.</summary>
        public QueryableProvider<T> GroupBy(Expression<Func<T, object>> expression)
        {
            groupBy = expression.Compile();
            return this;
        }

        public QueryableProvider<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
        {
            orders.Add(new KeyValuePair<Func<T, object>, OrderByType>(expression.Compile(), type));
            return this;
        }

        public List<T> ToList()
        {
            // Every row of the table is read and then filtered, grouped and sorted in memory with
            // the compiled lambdas. SqlSugar instead turns Where, GroupBy and OrderBy into the SQL
            // it sends, so each ToList, Count, Max, First or ToPageList here reads the whole
            // table.
            IEnumerable<T> rows = client.ReadAll<T>().Select(r => r.Value).Where(r => wheres.All(w => w(r)));
            if (groupBy != null)
            {
                rows = rows.GroupBy(groupBy).Select(g => g.First());
            }
            IOrderedEnumerable<T> ordered = null;
            foreach (var order in orders)
            {
                ordered = ordered == null
                    ? (order.Value == OrderByType.Asc ? rows.OrderBy(order.Key) : rows.OrderByDescending(order.Key))
                    : (order.Value == OrderByType.Asc ? ordered.ThenBy(order.Key) : ordered.ThenByDescending(order.Key));
            }
            return (ordered ?? rows).ToList();
        }

        public int Count(Expression<Func<T, bool>> expression) => Where(expression).ToList().Count;

        /// <summary>The largest value of the expression over the rows; default when there are none.</summary>
        public TResult Max<TResult>(Expression<Func<T, TResult>> expression) =>
            ToList().Select(expression.Compile()).DefaultIfEmpty().Max();

        /// <summary>The first row, or default when there is none.</summary>
        public T First() => ToList().FirstOrDefault();

        public T First(Expression<Func<T, bool>> expression) => Where(expression).First();

        /// <summary>Page pageIndex (from 1) of pageSize rows; totalNumber gets the count of all rows.</summary>
        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            var rows = ToList();
            totalNumber = rows.Count;
            return rows.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize).ToList();
        }
    }

    public class InsertableProvider<T>
    {
        private readonly SqlSugarClient client;
        private readonly T[] items;

        internal InsertableProvider(SqlSugarClient client, T[] items)
        {
            this.client = client;
            this.items = items;
        }

        public int ExecuteCommand()
        {
            if (items == null || items.Length == 0)
            {
                return 0;
            }
            var map = client.Map(typeof(T));
            var pars = new List<SugarParameter>();
            var values = items.Select(item => "(" + SqlSugarClient.Params(pars, map.Columns.Select(c => c.Property.GetValue(item))) + ")").ToList();
            return client.Execute("INSERT INTO " + CodeFirstProvider.Quote(map.Table) + " (" + string.Join(", ", map.Columns.Select(c => CodeFirstProvider.Quote(c.Info.DbColumnName)))
                + ") VALUES " + string.Join(", ", values), pars);
        }
    }

    public class DeleteableProvider<T>
    {
        private readonly SqlSugarClient client;
        private readonly List<Func<T, bool>> wheres = new List<Func<T, bool>>();
        private readonly List<string> whereSqls = new List<string>();

        internal DeleteableProvider(SqlSugarClient client) => this.client = client;

        public DeleteableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(expression.Compile());
            return this;
        }

        /// <summary>A condition in SQL, used as it is.</summary>
        public DeleteableProvider<T> Where(string whereSql)
        {
            whereSqls.Add(whereSql);
            return this;
        }

        public int ExecuteCommand()
        {
            var map = client.Map(typeof(T));
            var pars = new List<SugarParameter>();
            var conditions = whereSqls.Select(w => "(" + w + ")").ToList();
            if (wheres.Count > 0)
            {
                // The rows to delete are found by reading the whole table and testing each row
                // with the compiled conditions, and are then deleted by rowid. SqlSugar instead
                // puts the translated condition into the DELETE statement.
                var ids = client.ReadAll<T>().Where(r => wheres.All(w => w(r.Value))).Select(r => (object)r.Key).ToList();
                if (ids.Count == 0)
                {
                    return 0;
                }
                conditions.Add("rowid IN (" + SqlSugarClient.Params(pars, ids) + ")");
            }
            return client.Execute("DELETE FROM " + CodeFirstProvider.Quote(map.Table) + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : ""), pars);
        }

        public Task<int> ExecuteCommandAsync() => Task.Run(() => ExecuteCommand());
    }

    public class UpdateableProvider<T>
    {
        private readonly SqlSugarClient client;
        private readonly T item;
        private readonly object columns;
        private readonly List<Func<T, bool>> wheres = new List<Func<T, bool>>();

        internal UpdateableProvider(SqlSugarClient client, T item, object columns)
        {
            this.client = client;
            this.item = item;
            this.columns = columns;
        }

        public UpdateableProvider<T> Where(Expression<Func<T, bool>> expression)
        {
            wheres.Add(expression.Compile());
            return this;
        }

        public int ExecuteCommand()
        {
            var map = client.Map(typeof(T));
            var pars = new List<SugarParameter>();
            var table = CodeFirstProvider.Quote(map.Table);
            if (columns == null)
            {
                // The entity: every column but the key, on the row with its key.
                var set = map.Columns.Where(c => !c.Info.IsPrimarykey).Select(c => CodeFirstProvider.Quote(c.Info.DbColumnName) + " = " + SqlSugarClient.Params(pars, new[] { c.Property.GetValue(item) })).ToList();
                return client.Execute("UPDATE " + table + " SET " + string.Join(", ", set) + " WHERE " + map.KeyCondition(item, pars), pars);
            }
            // The object's values, by property or column name, on the rows Where selects.
            var values = columns is IDictionary<string, object> dict
                ? dict.ToList()
                : columns.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(columns))).ToList();
            var sets = new List<string>();
            foreach (var value in values)
            {
                var column = map.Columns.FirstOrDefault(c => c.Property.Name == value.Key) ?? map.Columns.FirstOrDefault(c => string.Equals(c.Info.DbColumnName, value.Key, StringComparison.OrdinalIgnoreCase));
                if (column != null && !column.Info.IsPrimarykey)
                {
                    sets.Add(CodeFirstProvider.Quote(column.Info.DbColumnName) + " = " + SqlSugarClient.Params(pars, new[] { value.Value }));
                }
            }
            // As in DeleteableProvider, the rows that Where selects are found in memory over the
            // whole table and then updated by rowid, not through a translated WHERE clause.
            var ids = client.ReadAll<T>().Where(r => wheres.All(w => w(r.Value))).Select(r => (object)r.Key).ToList();
            if (sets.Count == 0 || ids.Count == 0)
            {
                return 0;
            }
            return client.Execute("UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE rowid IN (" + SqlSugarClient.Params(pars, ids) + ")", pars);
        }
    }

    public class StorageableProvider<T>
    {
        private readonly SqlSugarClient client;
        private readonly T item;

        internal StorageableProvider(SqlSugarClient client, T item)
        {
            this.client = client;
            this.item = item;
        }

        /// <summary>Updates the row with the item's primary key, or inserts it when there is none.</summary>
        public int ExecuteCommand()
        {
            var map = client.Map(typeof(T));
            var pars = new List<SugarParameter>();
            var exists = client.Scalar("SELECT COUNT(*) FROM " + CodeFirstProvider.Quote(map.Table) + " WHERE " + map.KeyCondition(item, pars), pars) > 0;
            return exists ? client.Updateable(item).ExecuteCommand() : client.Insertable(new[] { item }).ExecuteCommand();
        }

        public Task<int> ExecuteCommandAsync() => Task.Run(() => ExecuteCommand());
    }
}
