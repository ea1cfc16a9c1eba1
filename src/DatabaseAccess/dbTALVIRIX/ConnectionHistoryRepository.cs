using DatabaseEntity.dbTALVIRIX;

namespace DatabaseAccess.dbTALVIRIX
{
    public interface IConnectionHistoryRepository : IDbKsp3Repository<ConnectionHistoryEntity>
    {
    }

    public class ConnectionHistoryRepository : DbKsp3Repository<ConnectionHistoryEntity>, IConnectionHistoryRepository
    {

    }
}
