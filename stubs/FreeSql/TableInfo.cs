// Stand-in for FreeSql.Internal.Model (FreeSql package, not served): the mapping of an entity class to its table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FreeSql.DataAnnotations;

namespace FreeSql.Internal.Model
{
    internal class ColumnInfo
    {
        public PropertyInfo Property;
        public string Name;
        public string DbType;
        public bool IsPrimary;
        public bool IsIdentity;

        public Type ValueType => TableInfo.MapType(Property.PropertyType);
        public bool IsNullable => !Property.PropertyType.IsValueType || Nullable.GetUnderlyingType(Property.PropertyType) != null;

        public object GetValue(object entity)
        {
            var value = Property.GetValue(entity);
            return value != null && value.GetType().IsEnum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        /// <summary>Sets a value read from the database, converted to the property's type.</summary>
        public void SetValue(object entity, object value)
        {
            if (value == null || value is DBNull)
            {
                Property.SetValue(entity, null);
                return;
            }
            var type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
            if (type == typeof(Guid) && !(value is Guid))
                value = value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            else if (type.IsEnum)
                value = Enum.ToObject(type, value);
            else if (!type.IsInstanceOfType(value))
                value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            Property.SetValue(entity, value);
        }
    }

    internal class TableInfo
    {
        /// <summary>The property types that have a column, with their column types.</summary>
        internal static readonly Dictionary<Type, (string SqlServer, string Sqlite)> DbTypes = new Dictionary<Type, (string, string)>
        {
            [typeof(string)] = ("nvarchar(255)", "NVARCHAR(255)"),
            [typeof(int)] = ("int", "INTEGER"),
            [typeof(long)] = ("bigint", "INTEGER"),
            [typeof(short)] = ("smallint", "INTEGER"),
            [typeof(byte)] = ("tinyint", "INTEGER"),
            [typeof(bool)] = ("bit", "BOOLEAN"),
            [typeof(double)] = ("float", "REAL"),
            [typeof(float)] = ("real", "REAL"),
            [typeof(decimal)] = ("decimal(10,2)", "DECIMAL(10,2)"),
            [typeof(DateTime)] = ("datetime", "DATETIME"),
            [typeof(Guid)] = ("uniqueidentifier", "CHARACTER(36)"),
            [typeof(byte[])] = ("varbinary(max)", "BLOB"),
        };

        private static readonly ConcurrentDictionary<Type, TableInfo> cache = new ConcurrentDictionary<Type, TableInfo>();

        public Type Type;
        public string Name;
        public List<ColumnInfo> Columns;

        public List<ColumnInfo> Primarys => Columns.Where(c => c.IsPrimary).ToList();
        public ColumnInfo Identity => Columns.FirstOrDefault(c => c.IsIdentity);

        /// <summary>Enums map as their underlying integer type.</summary>
        internal static Type MapType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        }

        public static TableInfo Get(Type type) => cache.GetOrAdd(type, t =>
        {
            // Properties whose type is missing from DbTypes, such as TimeSpan, DateTimeOffset,
            // char or unsigned integers, get no column and no error in this stub, while FreeSql
            // maps those types too.
            var table = new TableInfo
            {
                Type = t,
                Name = t.GetCustomAttribute<TableAttribute>()?.Name ?? t.Name,
                Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && DbTypes.ContainsKey(MapType(p.PropertyType)))
                    .Select(p => (p, a: p.GetCustomAttribute<ColumnAttribute>()))
                    .Where(x => x.a?.IsIgnore != true)
                    .Select(x => new ColumnInfo
                    {
                        Property = x.p,
                        Name = x.a?.Name ?? x.p.Name,
                        DbType = x.a?.DbType,
                        IsPrimary = x.a?.IsPrimary == true,
                        IsIdentity = x.a?.IsIdentity == true,
                    })
                    .ToList(),
            };
            if (!table.Columns.Any(c => c.IsPrimary))
            {
                var key = table.Identity ?? table.Columns.FirstOrDefault(c => string.Equals(c.Property.Name, "Id", StringComparison.OrdinalIgnoreCase));
                if (key != null)
                    key.IsPrimary = true;
            }
            return table;
        });
    }
}
