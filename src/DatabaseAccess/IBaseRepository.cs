/*
 * Defines the generic repository contract the data layer builds on: opening connections and
 * transactions, reading rows by key, by field values or in full, inserting, updating and deleting
 * single entities or lists, and running raw SQL for rows or an affected count. Almost every
 * operation takes an optional IDbTransaction, so a caller can pass one transaction to several
 * calls and commit them together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace DatabaseAccess
{
    public interface IBaseRepository<T>
    {
        string NameConnectionStringInConfig { get; }

        IDbConnection CreateConnection(IDbTransaction transaction = null);

        IDbTransaction UsingTransaction(IDbTransaction transaction = null);

        Task<IEnumerable<T>> GetByAsync<Ttype>(string table, string field, IEnumerable<Ttype> values);

        Task<IEnumerable<T>> GetListAsync(IDbTransaction transaction = null, int? commandTimeout = null);

        Task<T> GetAsync<TKey>(TKey id, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<int> InsertAsync(T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<int> InsertListAsync(List<T> entityToInserts, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<bool> UpdateAsync(T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<bool> UpdateListAsync(List<T> entityToUpdates, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<bool> DeleteAsync(T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null);

        Task<bool> DeleteListAsync(List<T> entityToDeletes, IDbTransaction transaction = null, int? commandTimeout = null);

        /// <summary>
        /// Takes a callback that receives a transaction and reports success as a bool; how the
        /// transaction is opened and ended is left to the implementation.
        /// </summary>
        Task<bool> UseTransactionAsync(Func<IDbTransaction, Task<bool>> actionWithTransaction);

        Task<IEnumerable<T>> QueryListAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null);

        Task<int> ExecuteAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null);
    }
}
