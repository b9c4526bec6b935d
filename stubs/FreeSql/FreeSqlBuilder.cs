// Stand-in for FreeSql's FreeSqlBuilder, DataType and provider types (FreeSql packages, not served).
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace FreeSql
{
    public enum DataType { SqlServer, Sqlite }

    public class FreeSqlBuilder
    {
        private Func<DbConnection> _connectionFactory;
        private Type _providerType;
        private bool _autoSyncStructure;

        /// <summary>Connections are made with System.Data.SqlClient; only DataType.SqlServer is used this way.</summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString, Type providerType)
        {
            if (dataType != DataType.SqlServer)
                throw new NotSupportedException("FreeSql stand-in: a connection string is taken for DataType.SqlServer only");
            return UseConnectionFactory(dataType, () => new SqlConnection(connectionString), providerType);
        }

        /// <summary>The factory is called for each statement; a connection it hands over closed is opened and closed again.</summary>
        public FreeSqlBuilder UseConnectionFactory(DataType dataType, Func<DbConnection> connectionFactory, Type providerType)
        {
            _connectionFactory = connectionFactory;
            _providerType = providerType;
            return this;
        }

        /// <summary>Creates an entity's table, when it is missing, before the first statement on it.</summary>
        public FreeSqlBuilder UseAutoSyncStructure(bool value)
        {
            _autoSyncStructure = value;
            return this;
        }

        /// <summary>Accepted, but values are always sent as command parameters here.</summary>
        public FreeSqlBuilder UseNoneCommandParameter(bool value) => this;

        public IFreeSql Build() =>
            (IFreeSql)Activator.CreateInstance(_providerType.MakeGenericType(typeof(IFreeSql)), _connectionFactory, _autoSyncStructure);
    }
}

namespace FreeSql.SqlServer
{
    public class SqlServerProvider<TMark> : FreeSql.Internal.AdoProvider
    {
        public SqlServerProvider(Func<DbConnection> connectionFactory, bool autoSyncStructure)
            : base(connectionFactory, autoSyncStructure, "SELECT SCOPE_IDENTITY()") { }

        internal override string CreateTableSql(FreeSql.Internal.Model.TableInfo table) =>
            $"IF OBJECT_ID(N'{Quote(table.Name)}', N'U') IS NULL CREATE TABLE {Quote(table.Name)} ({ColumnsSql(table, c => c.IsIdentity ? " IDENTITY(1,1)" : null, true)})";

        internal override string DbType(Type type) => FreeSql.Internal.Model.TableInfo.DbTypes[type].SqlServer;
    }
}

namespace FreeSql.Sqlite
{
    public class SqliteProvider<TMark> : FreeSql.Internal.AdoProvider
    {
        public SqliteProvider(Func<DbConnection> connectionFactory, bool autoSyncStructure)
            : base(connectionFactory, autoSyncStructure, "SELECT last_insert_rowid()") { }

        // SQLite's AUTOINCREMENT column is declared INTEGER PRIMARY KEY in its own definition.
        internal override string CreateTableSql(FreeSql.Internal.Model.TableInfo table) =>
            $"CREATE TABLE IF NOT EXISTS {Quote(table.Name)} ({ColumnsSql(table, c => c.IsIdentity ? " PRIMARY KEY AUTOINCREMENT" : null, table.Identity == null)})";

        internal override string DbType(Type type) => FreeSql.Internal.Model.TableInfo.DbTypes[type].Sqlite;
    }
}
