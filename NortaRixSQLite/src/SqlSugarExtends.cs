using SqlSugar;
using System.Reflection;

namespace NortaRix.SQLite
{
    public static class SqlSugarExtends
    {
        /// <summary>
        /// Any reflection or connection lookup error is thrown to the caller instead of falling back
        /// to the current database.
        /// </summary>
        public static ISqlSugarClient GetConncect<T>(this SqlSugarClient client)
        {
            //clientSqlSugarClient当前数据库对象
            var customAttribute = typeof(T).GetCustomAttribute<VZTenantAttribute>();
            if (customAttribute != null)
            {
                //如果有属该性换库Config
                return client.GetConnection(customAttribute.Name).CopyNew();
            }
            //没属该性不换库,方法的末尾copy当前库防止一个对象多次切库
            return client.CopyNew();
        }
    }
}
