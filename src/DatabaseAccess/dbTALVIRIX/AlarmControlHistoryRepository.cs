using DatabaseEntity.dbTALVIRIX;

namespace DatabaseAccess.dbTALVIRIX
{
    public interface IAlarmControlHistoryRepository : IDbKsp3Repository<AlarmControlHistoryEntity>
    {
    }

    public class AlarmControlHistoryRepository : DbKsp3Repository<AlarmControlHistoryEntity>, IAlarmControlHistoryRepository
    {

    }
}
