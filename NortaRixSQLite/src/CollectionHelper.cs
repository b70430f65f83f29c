/*
 * Maps DataRow data onto new instances of a type by matching each column name to a public property
 * of the same name through reflection. The DataTable overload copies the table's rows into a list
 * and passes it to the row-list overload, which calls CreateItem once per row. CreateItem assigns
 * a value directly when its runtime type equals the property type, and otherwise converts only to
 * decimal or int; any other mismatch leaves the property at its default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace NortaRix.SQLite
{
    public class CollectionHelper
    {
        /// <summary>
        /// The class has only static members, so the private constructor keeps it from being
        /// instantiated elsewhere.
        /// </summary>
        private CollectionHelper()
        {
        }

        /// <summary>
        /// Convert a List{DataRow} to a list of T
        /// </summary>
        /// <typeparam name="T">myClass</typeparam>
        /// <param name="rows">The DataRow list</param>
        /// <returns></returns>
        public static List<T>? ConvertTo<T>(IList<DataRow> rows)
        {
            // A null row list gives null rather than an empty list, while an empty list gives an
            // empty result.
            List<T>? list = null;
            if (rows is not null)
            {
                list = new List<T>();
                foreach (var row in rows)
                {
                    T item = CreateItem<T>(row);
                    list.Add(item);
                }
            }
            return list;
        }
        public static List<T>? ConvertTo<T>(DataTable table)
        {
            if (table == null) return null;
            // The rows are copied because table.Rows is a DataRowCollection, not an
            // IList<DataRow>.
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in table.Rows)
            {
                rows.Add(row);
            }
            return ConvertTo<T>(rows);
        }

        /// <summary>
        /// Convert a DataRow to an object of type T
        /// </summary>
        /// <typeparam name="T">A class witch perform a mapping on the DataRow</typeparam>
        /// <param name="row">The DataRow</param>
        /// <returns></returns>
        public static T? CreateItem<T>(DataRow row)
        {
            T? obj = default;
            if (row is not null)
            {
                // T needs a public parameterless constructor, otherwise Activator.CreateInstance
                // throws.
                obj = Activator.CreateInstance<T>();
                Type type = obj.GetType();
                foreach (DataColumn column in row.Table.Columns)
                {
                    // The lookup is case-sensitive and public only, so a column "id" does not fill
                    // a property "Id", and unmatched columns are skipped.
                    PropertyInfo property = type.GetProperty(column.ColumnName);
                    if (property == null) continue;
                    object value = row[column.ColumnName];
                    if (value is DBNull) continue;
                    // A SQLite integer read as long goes into a long? property neither here nor
                    // below, because Nullable<long> is not long, decimal or int.
                    if (value.GetType() == property.PropertyType)
                    {
                        property.SetValue(obj, value, null);
                    }
                    else
                    {
                        if (property.PropertyType == typeof(decimal))
                        {
                            decimal decimalValue = Convert.ToDecimal(value);
                            property.SetValue(obj, decimalValue, null);
                        }
                        else if (property.PropertyType == typeof(int))
                        {
                            // A long 7 becomes int 7, but a value outside the int range makes
                            // Convert.ToInt32 throw OverflowException.
                            int intValue = Convert.ToInt32(value);
                            property.SetValue(obj, intValue, null);
                        }
                    }
                }
            }
            return obj;
        }

    }
}
