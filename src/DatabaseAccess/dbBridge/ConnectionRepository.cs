using DatabaseEntity.dbBridge;

namespace DatabaseAccess.dbBridge
{
    public class ConnectionRepository : dbBridgeRepository<ConnectionEntity>, IConnectionRepository
    {
    }
}
