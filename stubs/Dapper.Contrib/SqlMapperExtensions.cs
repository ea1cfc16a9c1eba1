// Stand-in for Dapper.Contrib, which NuGet does not serve here: only the attributes and the
// async CRUD members that DatabaseAccess calls. It builds plain SQL and hands it to Dapper.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        public static Task<T> GetAsync<T>(this IDbConnection connection, object id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var parameters = new DynamicParameters();
            parameters.Add("id", id);
            var sql = $"SELECT * FROM {TableName(typeof(T))} WHERE [{KeyProperties(typeof(T)).Single().Name}] = @id";
            return connection.QueryFirstOrDefaultAsync<T>(sql, parameters, transaction, commandTimeout);
        }

        public static Task<IEnumerable<T>> GetAllAsync<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return connection.QueryAsync<T>($"SELECT * FROM {TableName(typeof(T))}", null, transaction, commandTimeout);
        }

        /// <summary>
        /// Returns the affected row count, whereas Dapper.Contrib's InsertAsync returns the new
        /// identity for a single entity. ExplicitKey columns are inserted and Key columns are
        /// skipped.
        /// </summary>
        public static Task<int> InsertAsync<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var type = EntityType(typeof(T));
            var columns = type.GetProperties().Where(q => q.GetCustomAttribute<KeyAttribute>() == null).Select(q => q.Name).ToList();
            var sql = $"INSERT INTO {TableName(type)} ({string.Join(", ", columns.Select(q => $"[{q}]"))}) VALUES ({string.Join(", ", columns.Select(q => $"@{q}"))})";
            return connection.ExecuteAsync(sql, entityToInsert, transaction, commandTimeout);
        }

        public static async Task<bool> UpdateAsync<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var type = EntityType(typeof(T));
            var keys = KeyProperties(type);
            var columns = type.GetProperties().Except(keys).Select(q => $"[{q.Name}] = @{q.Name}");
            var sql = $"UPDATE {TableName(type)} SET {string.Join(", ", columns)} WHERE {WhereKeys(keys)}";
            return await connection.ExecuteAsync(sql, entityToUpdate, transaction, commandTimeout) > 0;
        }

        public static async Task<bool> DeleteAsync<T>(this IDbConnection connection, T entityToDelete, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var type = EntityType(typeof(T));
            var sql = $"DELETE FROM {TableName(type)} WHERE {WhereKeys(KeyProperties(type))}";
            return await connection.ExecuteAsync(sql, entityToDelete, transaction, commandTimeout) > 0;
        }

        private static Type EntityType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : type;
        }

        /// <summary>
        /// A class without [Table] throws here, whereas Dapper.Contrib falls back to a name built
        /// from the type name.
        /// </summary>
        private static string TableName(Type type)
        {
            return $"[{type.GetCustomAttribute<TableAttribute>().Name}]";
        }

        private static List<PropertyInfo> KeyProperties(Type type)
        {
            return type.GetProperties()
                .Where(q => q.GetCustomAttribute<KeyAttribute>() != null || q.GetCustomAttribute<ExplicitKeyAttribute>() != null)
                .ToList();
        }

        /// <summary>
        /// With no key properties this yields an empty condition, whereas Dapper.Contrib's update
        /// and delete throw ArgumentException.
        /// </summary>
        private static string WhereKeys(IEnumerable<PropertyInfo> keys)
        {
            return string.Join(" AND ", keys.Select(q => $"[{q.Name}] = @{q.Name}"));
        }
    }
}
