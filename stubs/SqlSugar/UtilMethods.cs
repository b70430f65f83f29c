// Stand-in for SqlSugar (not served): turns a statement and its parameters into plain SQL text for logs.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlSugar
{
    public static class UtilMethods
    {
        /// <summary>The SQL with each parameter name replaced by its value written as an SQL literal.</summary>
        public static string GetNativeSql(string sql, SugarParameter[] pars)
        {
            if (pars == null || pars.Length == 0)
            {
                return sql;
            }
            return Regex.Replace(sql, @"@\w+", m =>
            {
                var p = pars.FirstOrDefault(x => x.ParameterName == m.Value);
                return p == null ? m.Value : ToLiteral(p.Value);
            });
        }

        private static string ToLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case string s:
                    return "'" + s.Replace("'", "''") + "'";
                case DateTime d:
                    return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case byte[] bytes:
                    return "X'" + string.Concat(bytes.Select(x => x.ToString("X2"))) + "'";
                case IFormattable f when value.GetType().IsPrimitive || value is decimal:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }
}
