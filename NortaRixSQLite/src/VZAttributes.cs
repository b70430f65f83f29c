/*
 * Attributes that SQLiteHelper reads: VZColumn renames a column and sets key and nullability,
 * VZTable renames the table, VZTenant sends an entity to its own database file, and
 * VZIgnoreColumns leaves a property out of the table.
 */
using System;

namespace NortaRix.SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class VZColumnAttribute : Attribute
    {
        public string Name { get; private set; }
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Defaults to true, but it has no effect when IsPrimary is set.
        /// </summary>
        public bool IsNullable { get; set; } = true;

        public VZColumnAttribute(string name)
        {
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VZTableAttribute : Attribute
    {
        public string Name { get; private set; }

        public VZTableAttribute(string name)
        {
            this.Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VZTenantAttribute : Attribute
    {
        public string Name { get; private set; }

        public VZTenantAttribute(string name)
        {
            this.Name = name;
        }
    }


    [AttributeUsage(AttributeTargets.Property)]
    public class VZIgnoreColumns : Attribute { }
}
