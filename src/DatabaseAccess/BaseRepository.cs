/*
 * Generic SQL Server repository base that reads a named connection string from the application
 * config and runs Dapper and Dapper.Contrib calls for an entity type T. Every data method gets its
 * connection from CreateConnection(transaction), which reuses the transaction's connection when
 * one is passed and otherwise makes a new unopened SqlConnection, so calls given the same
 * transaction share one connection. Bulk insert turns the entities into an XML-backed CTE and
 * inserts from it in one statement. UseTransactionAsync and UsingTransaction open a connection and
 * begin the transaction that callers then hand to the other methods.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Dapper.Contrib.Extensions;
using Dapper;
using ClassHelper;
using System.Reflection;
using DatabaseEntity;
using ClassHelper.SqlHelpers;

namespace DatabaseAccess
{
    public abstract class BaseRepository<T> : IBaseRepository<T> where T : class, IBaseEntity
    {
        /// <summary>
        /// The name is a key into ConfigurationManager.ConnectionStrings, looked up again for each
        /// new connection rather than stored as a connection string.
        /// </summary>
        protected BaseRepository(string nameConnectionStringInConfig)
        {
            NameConnectionStringInConfig = nameConnectionStringInConfig;
        }

        public virtual string NameConnectionStringInConfig { get; }
        
        public  Task<int> ExecuteAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            // Without a transaction the connection is unopened; Dapper opens it for the call and
            // closes it afterwards.
            var connection = CreateConnection(transaction);
            return  connection.ExecuteAsync( sql, param, transaction, commandTimeout, commandType);

        }

        public static string GetConnectionString(string nameValueInConfig)
        {
            // When no entry has this name the indexer returns null and reading ConnectionString
            // throws NullReferenceException.
            return ConfigurationManager.ConnectionStrings[nameValueInConfig].ConnectionString;
        }

        public static IDbConnection CreateConnection(string nameValueInConfig)
        {
            var connectionString = GetConnectionString(nameValueInConfig);
            IDbConnection dbConnection = new SqlConnection(connectionString);
            return dbConnection;
        }

        public virtual IDbConnection CreateConnection(IDbTransaction transaction = null)
        {
            // Commands in a transaction must run on that transaction's connection, so it takes
            // precedence over a fresh connection.
            IDbConnection dbConnection = transaction?.Connection;
            if (dbConnection == null)
            {
                dbConnection = CreateConnection(NameConnectionStringInConfig);
            }
            return dbConnection;
        }

        public virtual IDbTransaction UsingTransaction(IDbTransaction transaction = null)
        {
            var dbConnection = CreateConnection(transaction);
            // BeginTransaction needs an open connection; the caller owns the returned transaction
            // and its connection and must commit and dispose them.
            dbConnection.Open();
            return dbConnection.BeginTransaction();
        }

        /// <summary>
        /// Produces a script that declares an XML variable holding the serialized values and a CTE
        /// named cteTableName with one column per public property of X, read from each root/{type
        /// name of X} node. commentQuery becomes a leading SQL line comment. The caller must append
        /// a statement that reads the CTE, since a WITH clause cannot stand alone.
        /// </summary>
        public static StringBuilder CreateTableCTEQuery<X>(IEnumerable<X> values, string cteTableName = "cte",string commentQuery = null)
        {
            var commandText = new StringBuilder();
            #region builder
            var xmlValueFormat = values.ToList().SerializeToXmlString();
            var columnFormatSql = typeof(X).GetProperties().Select(q => SqlColumnFormat.WrapColumnSql(q)).StringJoin(",\n\t\t\t");
            // Single quotes are doubled so the XML stays inside the N'...' literal; e.g. O'Hara
            // becomes O''Hara.
            commandText.Append($"--{commentQuery}\r\n" +
                                "DECLARE @xml XML = N'" + xmlValueFormat.Replace("'", "''") + "';\r\n" +
                               "WITH " + cteTableName + "\r\n" +
                               "AS (SELECT " + columnFormatSql + "\r\n" +
                               "    FROM @xml.nodes('root/" + typeof(X).Name + "') t(c) )");
            #endregion 

            return commandText;
        }
        /// <summary>
        /// Describes how one property is read from the XML: SqlType is the type given to
        /// xml.value() and CastValue is an optional format string with {0} that wraps that read.
        /// </summary>
        public class SqlColumnFormat
        {
            /// <summary>
            /// Types absent from this map are read as NVARCHAR(MAX) by WrapColumnSql; DateTime is
            /// read as DATETIMEOFFSET and then cast to DATETIME.
            /// </summary>
            public static Dictionary<Type, SqlColumnFormat> SqlTypeMapped = new Dictionary<Type, SqlColumnFormat>()
            { 
                {typeof(string), new SqlColumnFormat("NVARCHAR(MAX)", null ) },
                {typeof(DateTime), new SqlColumnFormat("DATETIMEOFFSET", "CAST( {0} AS DATETIME)") }  ,                                                                                                                
            };
           
            public SqlColumnFormat(string SqlType, string CastValue)
            {
                this.SqlType = SqlType;
                this.CastValue = CastValue;
            }

            public string SqlType { get; set; }
            public string CastValue { get; set; }

            /// <summary>
            /// For a DateTime property Created this yields [Created] = CAST(
            /// t.c.value('Created[1]', 'DATETIMEOFFSET') AS DATETIME); for a string Name it yields
            /// [Name] = t.c.value('Name[1]', 'NVARCHAR(MAX)').
            /// </summary>
            public static string WrapColumnSql(PropertyInfo propertyInfo)
            {
                var netType = propertyInfo.PropertyType.GetTypeNotNullable();
                if (!SqlTypeMapped.TryGetValue(netType, out var sqlColumnFormat))
                    sqlColumnFormat = SqlTypeMapped[typeof(string)];

                var convertValue =  $"t.c.value('{propertyInfo.Name}[1]', '{sqlColumnFormat.SqlType}')";
                // A null CastValue falls back to the bare format {0}, so the xml.value() call is
                // used without a wrapper.
                var sqlValueFormat = $"{string.Format(sqlColumnFormat.CastValue??"{0}", convertValue)}";
                var r = $" [{propertyInfo.Name}] = {sqlValueFormat} ";
                return r;
            }
        }

        /// <summary>
        /// Requires T to carry Dapper.Contrib's TableAttribute; without it the as-cast yields null
        /// and reading Name throws NullReferenceException.
        /// </summary>
        public static string GetTableName()
        {
            var tableInfo = typeof(T).GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
            var tableName = (tableInfo as TableAttribute).Name;
            return tableName;
        }

        /// <summary>
        /// Returns every public property name of T, and through keys the names of those marked with
        /// Dapper.Contrib's KeyAttribute.
        /// </summary>
        public static List<string> GetColumns(out List<string> keys)
        {
            var properties = typeof(T).GetProperties();
            keys = properties.Where(q => q.GetCustomAttribute<KeyAttribute>(true) != null)
                .Select(q => q.Name)
                .ToList();
            return properties.Select(q => q.Name).ToList();
        }

        public Task<IEnumerable<T>> GetByAsync<Ttype>(string table, string field, IEnumerable<Ttype> values)
        {

            // The table name is bracket-quoted with ] doubled, while field is inserted as written.
            // Dapper expands IN @values into one parameter per element.
            var query = $" SELECT * FROM dbo.[{table?.Replace("]", "]]") }] WHERE {field} IN @values; ";
            var q = new { values };
            return QueryListAsync(query, q);
        }

        public async Task<int> InsertListAsync(List<T> entityToInserts, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            // Null or empty lists, as judged by HasItem, skip the database and report zero rows.
            if (!entityToInserts.HasItem()) return 0;
            var table = GetTableName();
            var columns = GetColumns(out var keys);

            var cte = CreateTableCTEQuery(entityToInserts, "cte", $"INSERT LIST TO {table}");
            // Key columns are left out so the database supplies them; e.g. properties Id [Key],
            // Name and Created give Name,Created for both the INSERT list and the SELECT from the
            // CTE.
            var columnInserts = columns.Except(keys).StringJoin(",");

            var query = $@"
{cte}
INSERT INTO {table}
({columnInserts})
SELECT {columnInserts} FROM cte;
";
            return await ExecuteAsync(query, commandTimeout: commandTimeout, transaction: transaction);
        }

        public  Task<T> GetAsync<TKey>(TKey id, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return SqlMapperExtensions.GetAsync<T>(CreateConnection(transaction), id,transaction, commandTimeout);
        }
        public  Task<IEnumerable<T>> GetListAsync(IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return SqlMapperExtensions.GetAllAsync<T>(CreateConnection(transaction),transaction,commandTimeout);
        }


        public Task<IEnumerable<T>> QueryListAsync(string sql, object param = null, IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            var connection = CreateConnection(transaction);
            return connection.QueryAsync<T>(sql, param, transaction, commandTimeout, commandType);
        }
        public  Task<bool> DeleteAsync(T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return SqlMapperExtensions.DeleteAsync<T>(CreateConnection(transaction), entityToDelete ,transaction, commandTimeout);
        }
        public Task<bool> DeleteListAsync(List<T> entityToDeletes, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            // The whole List<T> goes to one Dapper.Contrib call, which treats it as a collection
            // and deletes each element by its key.
            return SqlMapperExtensions.DeleteAsync<List<T>>(CreateConnection(transaction), entityToDeletes ,transaction, commandTimeout);
        }


        public  Task<int> InsertAsync(T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return SqlMapperExtensions.InsertAsync<T>(CreateConnection(transaction), entityToInsert, transaction, commandTimeout);
        }
        public  Task<bool> UpdateAsync(T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            return SqlMapperExtensions.UpdateAsync<T>(CreateConnection(transaction), entityToUpdate, transaction, commandTimeout);
        }
        public Task<bool> UpdateListAsync(List<T> entityToUpdates, IDbTransaction transaction = null, int? commandTimeout = null)
        {
            // As with DeleteListAsync, the list is passed whole and each element is updated by its
            // key.
            return SqlMapperExtensions.UpdateAsync<List<T>>(CreateConnection(transaction), entityToUpdates , transaction, commandTimeout);
        }
        
        /// <summary>
        /// The callback must pass the given transaction to repository methods so they reuse the
        /// connection opened here. True commits and returns true; false leaves the transaction
        /// uncommitted, and disposing a SqlTransaction rolls it back, so the method returns false.
        /// Exceptions are logged and reported as false.
        /// </summary>
        public async Task<bool> UseTransactionAsync(Func<IDbTransaction, Task<bool>> actionWithTransaction)
        {
            IDbTransaction tran = null;
            try
            {
                using (var cnn = CreateConnection())
                {
                    cnn.Open();
                    using (tran = cnn.BeginTransaction())
                    {
                        var isSuccess = await actionWithTransaction(tran);
                        if (isSuccess)
                        {
                            tran.Commit();
                            return true;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Rollback runs only while the transaction still has a connection, which it loses
                // after commit or rollback.
                if (tran?.Connection != null)
                    tran.Rollback();
                tran?.Dispose();
                LogHelper.Log(ex);
            }
            return false;
        }

    }
}
