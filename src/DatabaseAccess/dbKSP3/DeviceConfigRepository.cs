/*
 * Reads active device configurations and upserts a batch of them into DeviceConfig. Save builds
 * its MERGE from the column lists GetColumns supplies and the CTE CreateTableCTEQuery builds from
 * the entities, matching rows on ID.
 */
using ClassHelper;
using DatabaseEntity.dbKSP3;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DatabaseAccess.dbKSP3
{
    public interface IDeviceConfigRepository : IDbKsp3Repository<DeviceConfigEntity>
    {
        Task<IEnumerable<DeviceConfigEntity>> GetListBaseAsync();

        Task<int> Save(List<DeviceConfigEntity> deviceConfigs);
    }

    public class DeviceConfigRepository : DbKsp3Repository<DeviceConfigEntity>, IDeviceConfigRepository
    {
        public async Task<IEnumerable<DeviceConfigEntity>> GetListBaseAsync()
        {
            // Only rows whose State is 0 or NULL are returned, ordered by Position read as a
            // number, so "10" follows "9".
            const string query = @"
SELECT ID,
       Position,
       Name,
       Medium,
       AO,
       AG,
       APS,
       SwitchingOffType
FROM dbo.DeviceConfig
WHERE ISNULL(State, 0) = 0
ORDER BY CAST(Position AS INT);
";
            return await QueryListAsync(query);
        }

        public Task<int> Save(List<DeviceConfigEntity> deviceConfigs)
        {
            var cteQuery = CreateTableCTEQuery(deviceConfigs);
            var cols = GetColumns(out var pks);

            // E.g. columns ID, Name, CreateTime, UpdateTime with key ID give "Name = S.Name" in
            // the update, while the insert lists Name, CreateTime and UpdateTime taken from the
            // source. Matched rows keep their CreateTime and get UpdateTime from GETDATE().
            var update = (cols.Except(pks).Except(new[] { nameof(DeviceConfigEntity.CreateTime), nameof(DeviceConfigEntity.UpdateTime) }))
                .Select(q => $@" {q} = S.{q}");
            var updateSource = TextFormatHelper.StringJoin(update, "\n\t\t   ,");

            var insertTarget = TextFormatHelper.StringJoin(cols.Except(pks), ",");
            var insertValue = TextFormatHelper.StringJoin(cols.Except(pks).Select(q => $@"S.{q}"), ",");

            var query = $@"
{cteQuery}
MERGE DeviceConfig T USING cte S
ON S.ID = T.ID

WHEN MATCHED
	THEN UPDATE
		SET CreateTime = T.CreateTime
		   ,UpdateTime = GETDATE()
		   ,{updateSource}

WHEN NOT MATCHED BY TARGET
	THEN INSERT ({insertTarget})
			VALUES ({insertValue})
;
";

            return ExecuteAsync(query);
        }
    }
}
