// Stand-in for SqlSugar (not served): the table and columns of an entity type, taken from its public
// properties and adjusted by the configured EntityNameService and EntityService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    internal sealed class ColumnMap
    {
        public PropertyInfo Property;
        public EntityColumnInfo Info;
    }

    internal sealed class EntityMap
    {
        public string Table;
        public List<ColumnMap> Columns;
        public List<ColumnMap> Keys;

        public static EntityMap Of(Type type, ConfigureExternalServices services)
        {
            var entity = new EntityInfo { DbTableName = type.Name };
            services?.EntityNameService?.Invoke(type, entity);
            var columns = new List<ColumnMap>();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var info = new EntityColumnInfo { DbColumnName = property.Name };
                services?.EntityService?.Invoke(property, info);
                if (!info.IsIgnore)
                {
                    columns.Add(new ColumnMap { Property = property, Info = info });
                }
            }
            return new EntityMap { Table = entity.DbTableName, Columns = columns, Keys = columns.Where(c => c.Info.IsPrimarykey).ToList() };
        }

        /// <summary>The key columns; an entity without a primary key can't be updated or stored by key.</summary>
        public List<ColumnMap> RequireKeys()
        {
            if (Keys.Count == 0)
            {
                throw new InvalidOperationException("Table " + Table + " has no primary key.");
            }
            return Keys;
        }

        /// <summary>"key1" = @p0 AND … for the item's key values, added to pars.</summary>
        public string KeyCondition(object item, List<SugarParameter> pars) =>
            string.Join(" AND ", RequireKeys().Select(k => CodeFirstProvider.Quote(k.Info.DbColumnName) + " = " + SqlSugarClient.Params(pars, new[] { k.Property.GetValue(item) })));
    }
}
