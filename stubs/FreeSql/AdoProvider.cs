// Stand-in for FreeSql's common provider (FreeSql package, not served): runs the statements over ADO.NET.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FreeSql.Internal.Model;

namespace FreeSql.Internal
{
    public abstract class AdoProvider : IFreeSql
    {
        private readonly Func<DbConnection> _connectionFactory;
        private readonly bool _autoSyncStructure;
        private readonly string _identitySql;
        private readonly ConcurrentDictionary<Type, bool> _synced = new ConcurrentDictionary<Type, bool>();

        protected AdoProvider(Func<DbConnection> connectionFactory, bool autoSyncStructure, string identitySql)
        {
            _connectionFactory = connectionFactory;
            _autoSyncStructure = autoSyncStructure;
            _identitySql = identitySql;
        }

        public ISelect<T1> Select<T1>() where T1 : class => new Select<T1>(this);
        public IDelete<T1> Delete<T1>() where T1 : class => new Delete<T1>(this);
        public IBaseRepository<T1> GetRepository<T1>() where T1 : class => new Repository<T1>(this);

        internal abstract string CreateTableSql(TableInfo table);
        internal abstract string DbType(Type type);

        internal static string Quote(string name) => "[" + name + "]";

        /// <summary>The column definitions of CREATE TABLE, with a PRIMARY KEY clause when asked.</summary>
        internal string ColumnsSql(TableInfo table, Func<ColumnInfo, string> identityClause, bool primaryKeyClause)
        {
            var defs = table.Columns.Select(c => Quote(c.Name) + " " + (c.DbType ?? DbType(c.ValueType)) + identityClause(c)
                + (c.IsPrimary || !c.IsNullable ? " NOT NULL" : "")).ToList();
            if (primaryKeyClause && table.Primarys.Count > 0)
                defs.Add("PRIMARY KEY (" + string.Join(", ", table.Primarys.Select(c => Quote(c.Name))) + ")");
            return string.Join(", ", defs);
        }

        /// <summary>
        /// Runs one statement with its values as parameters @p0, @p1, ... on a connection from the
        /// factory, creating the entity's table first when auto sync is on.
        /// </summary>
        internal async Task<TResult> ExecuteAsync<TResult>(TableInfo table, string sql, List<object> values, Func<DbCommand, Task<TResult>> run)
        {
            var connection = _connectionFactory();
            var opened = connection.State != ConnectionState.Open;
            if (opened)
                await connection.OpenAsync();
            try
            {
                // Only the create statement runs, once per entity type and provider. FreeSql's own
                // auto sync also adds the columns that an existing table lacks.
                if (_autoSyncStructure && !_synced.ContainsKey(table.Type))
                {
                    using (var create = connection.CreateCommand())
                    {
                        create.CommandText = CreateTableSql(table);
                        await create.ExecuteNonQueryAsync();
                    }
                    _synced[table.Type] = true;
                }
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (var i = 0; i < values.Count; i++)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = values[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    return await run(command);
                }
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }

        internal Task<List<T1>> QueryAsync<T1>(List<string> where, List<object> values)
        {
            var table = TableInfo.Get(typeof(T1));
            var sql = "SELECT " + string.Join(", ", table.Columns.Select(c => Quote(c.Name))) + " FROM " + Quote(table.Name) + WhereSql(where);
            return ExecuteAsync(table, sql, values, async command =>
            {
                var list = new List<T1>();
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        var item = Activator.CreateInstance<T1>();
                        for (var i = 0; i < table.Columns.Count; i++)
                            table.Columns[i].SetValue(item, reader.GetValue(i));
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        internal static string WhereSql(List<string> where) => where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", where);

        /// <summary>"[key] = @pN" for each primary key of the entity, its values added to values.</summary>
        internal static string KeySql(TableInfo table, object entity, List<object> values)
        {
            if (table.Primarys.Count == 0)
                throw new InvalidOperationException($"FreeSql stand-in: {table.Type.Name} has no primary key");
            return string.Join(" AND ", table.Primarys.Select(c => Quote(c.Name) + " = " + Param(c.GetValue(entity), values)));
        }

        internal static string Param(object value, List<object> values)
        {
            values.Add(value);
            return "@p" + (values.Count - 1);
        }

        internal async Task<T1> InsertOrUpdateAsync<T1>(T1 entity)
        {
            var table = TableInfo.Get(typeof(T1));
            var identity = table.Identity;
            var sets = table.Columns.Where(c => !c.IsPrimary && !c.IsIdentity).ToList();
            if (identity == null || !Equals(identity.GetValue(entity), Activator.CreateInstance(identity.ValueType)))
            {
                var values = new List<object>();
                var update = "UPDATE " + Quote(table.Name) + " SET " + string.Join(", ", sets.Select(c => Quote(c.Name) + " = " + Param(c.GetValue(entity), values)))
                    + " WHERE " + KeySql(table, entity, values);
                if (await ExecuteAsync(table, update, values, command => command.ExecuteNonQueryAsync()) > 0)
                    return entity;
            }
            foreach (var key in table.Primarys.Where(c => c.ValueType == typeof(Guid) && Equals(c.GetValue(entity), Guid.Empty)))
                key.SetValue(entity, Guid.NewGuid());
            var inserted = table.Columns.Where(c => !c.IsIdentity).ToList();
            var insertValues = new List<object>();
            var insert = "INSERT INTO " + Quote(table.Name) + " (" + string.Join(", ", inserted.Select(c => Quote(c.Name))) + ") VALUES ("
                + string.Join(", ", inserted.Select(c => Param(c.GetValue(entity), insertValues))) + ")";
            if (identity == null)
                await ExecuteAsync(table, insert, insertValues, command => command.ExecuteNonQueryAsync());
            else
                identity.SetValue(entity, await ExecuteAsync(table, insert + "; " + _identitySql, insertValues, command => command.ExecuteScalarAsync()));
            return entity;
        }
    }

    internal class Select<T1> : ISelect<T1> where T1 : class
    {
        private readonly AdoProvider _orm;
        private readonly List<string> _where = new List<string>();
        private readonly List<object> _values = new List<object>();

        public Select(AdoProvider orm) => _orm = orm;

        public ISelect<T1> Where(Expression<Func<T1, bool>> exp)
        {
            _where.Add(ExpressionSql.Translate(exp, TableInfo.Get(typeof(T1)), _values));
            return this;
        }

        public ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp) => condition ? Where(exp) : this;

        public Task<List<T1>> ToListAsync() => _orm.QueryAsync<T1>(_where, _values);

        /// <summary>
        /// This reads every matching row and keeps the first, while FreeSql's ToOne limits the
        /// query itself to one row.
        /// </summary>
        public async Task<T1> ToOneAsync() => (await ToListAsync()).FirstOrDefault();
    }

    internal class Delete<T1> : IDelete<T1> where T1 : class
    {
        private readonly AdoProvider _orm;
        private readonly List<string> _where = new List<string>();
        private readonly List<object> _values = new List<object>();

        public Delete(AdoProvider orm) => _orm = orm;

        public IDelete<T1> Where(T1 item)
        {
            _where.Add(AdoProvider.KeySql(TableInfo.Get(typeof(T1)), item, _values));
            return this;
        }

        /// <summary>Deletes nothing without a condition.</summary>
        public Task<int> ExecuteAffrowsAsync()
        {
            var table = TableInfo.Get(typeof(T1));
            if (_where.Count == 0)
                return Task.FromResult(0);
            return _orm.ExecuteAsync(table, "DELETE FROM " + AdoProvider.Quote(table.Name) + AdoProvider.WhereSql(_where), _values, command => command.ExecuteNonQueryAsync());
        }
    }

    internal class Repository<TEntity> : IBaseRepository<TEntity> where TEntity : class
    {
        private readonly AdoProvider _orm;

        public Repository(AdoProvider orm) => _orm = orm;

        public Task<TEntity> InsertOrUpdateAsync(TEntity entity) => _orm.InsertOrUpdateAsync(entity);
    }
}
