/*
 * Repository for AlarmControlHistoryEntity rows, using only the operations inherited from
 * DbKsp3Repository.
 */
using DatabaseEntity.dbKSP3;

namespace DatabaseAccess.dbKSP3
{
    public interface IAlarmControlHistoryRepository : IDbKsp3Repository<AlarmControlHistoryEntity>
    {
    }

    public class AlarmControlHistoryRepository : DbKsp3Repository<AlarmControlHistoryEntity>, IAlarmControlHistoryRepository
    {

    }
}
