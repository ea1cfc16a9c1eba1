/*
 * Base for dbBridge repositories, handing the base class a fixed name.
 */
using DatabaseEntity;
using System;

namespace DatabaseAccess.dbBridge
{
    public interface IdbBridgeRepository<T> : IBaseRepository<T>
    {
    }

    public abstract class dbBridgeRepository<T> : BaseRepository<T> where T : class, IBaseEntity
    {
        /// <summary>
        /// nameof ignores the type argument, so this is always "DBBRIDGE": "dbBridgeRepository"
        /// upper-cased with "REPOSITORY" removed.
        /// </summary>
        public static string Name => nameof(dbBridgeRepository<T>).ToUpper().Replace("REPOSITORY", "");

        protected dbBridgeRepository() : base(Name)
        {

        }
    }
}
