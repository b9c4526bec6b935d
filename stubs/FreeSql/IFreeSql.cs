// Stand-in for FreeSql's IFreeSql, ISelect, IDelete and IBaseRepository (FreeSql packages, not served).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FreeSql;

public interface IFreeSql
{
    ISelect<T1> Select<T1>() where T1 : class;
    IDelete<T1> Delete<T1>() where T1 : class;
    IBaseRepository<T1> GetRepository<T1>() where T1 : class;
}

namespace FreeSql
{
    public interface ISelect<T1> where T1 : class
    {
        /// <summary>Conditions given in several calls are joined with AND.</summary>
        ISelect<T1> Where(Expression<Func<T1, bool>> exp);
        ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        Task<List<T1>> ToListAsync();
        /// <summary>The first row, or null when none matches.</summary>
        Task<T1> ToOneAsync();
    }

    public interface IDelete<T1> where T1 : class
    {
        /// <summary>Deletes the row with this entity's primary key.</summary>
        IDelete<T1> Where(T1 item);
        Task<int> ExecuteAffrowsAsync();
    }

    public interface IBaseRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// Updates the row with the entity's primary key, or inserts the entity when there is none. An
        /// identity key that is still 0 always inserts, and the new key is set on the entity; an empty
        /// Guid key gets a new Guid.
        /// </summary>
        Task<TEntity> InsertOrUpdateAsync(TEntity entity);
    }
}
