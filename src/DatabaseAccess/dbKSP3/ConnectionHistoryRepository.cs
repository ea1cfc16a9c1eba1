/*
 * Repository for ConnectionHistoryEntity rows, using only the operations inherited from
 * DbKsp3Repository.
 */
using DatabaseEntity.dbKSP3;

namespace DatabaseAccess.dbKSP3
{
    public interface IConnectionHistoryRepository : IDbKsp3Repository<ConnectionHistoryEntity>
    {
    }

    public class ConnectionHistoryRepository : DbKsp3Repository<ConnectionHistoryEntity>, IConnectionHistoryRepository
    {

    }
}
