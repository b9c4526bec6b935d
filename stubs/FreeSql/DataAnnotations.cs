// Stand-in for FreeSql.DataAnnotations (FreeSql package, not served): how a class maps to its table.
using System;

namespace FreeSql.DataAnnotations
{
    /// <summary>The table's name, when it is not the class's name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        /// <summary>The column's name, when it is not the property's name.</summary>
        public string Name { get; set; }
        /// <summary>The column type used when the table is created, e.g. "nvarchar(128)".</summary>
        public string DbType { get; set; }
        /// <summary>Without any, an identity column or else a property named Id is the key.</summary>
        public bool IsPrimary { get; set; }
        public bool IsIdentity { get; set; }
        /// <summary>The property has no column.</summary>
        public bool IsIgnore { get; set; }
    }
}
