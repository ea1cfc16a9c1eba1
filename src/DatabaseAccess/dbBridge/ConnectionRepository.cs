/*
 * Repository for ConnectionEntity rows, adding nothing to the inherited dbBridgeRepository
 * operations.
 */
using DatabaseEntity.dbBridge;

namespace DatabaseAccess.dbBridge
{
    public interface IConnectionRepository : IdbBridgeRepository<ConnectionEntity>
    {
    }

    public class ConnectionRepository : dbBridgeRepository<ConnectionEntity>, IConnectionRepository
    {
    }
}
