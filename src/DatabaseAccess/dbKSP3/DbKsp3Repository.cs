/*
 * Ties repositories of dbKSP3 entities to one configured connection string whose name is derived
 * from fixed text.
 */
using DatabaseEntity;
using System;
using System.Data.SqlClient;

namespace DatabaseAccess.dbKSP3
{
    public interface IDbKsp3Repository<T> : IBaseRepository<T>
    {
    }

    public abstract class DbKsp3Repository<T> : BaseRepository<T> where T : class, IBaseEntity
    {
        /// <summary>
        /// "DbKsp3Repository" upper-cased is DBKSP3REPOSITORY; removing REPOSITORY leaves DBKSP3,
        /// the config key passed to the base.
        /// </summary>
        public static string Name => "DbKsp3Repository".ToUpper().Replace("REPOSITORY","");

        protected DbKsp3Repository() : base(Name)
        {           
               
        }
    }
}
