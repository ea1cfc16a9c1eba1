/*
 * Upserts alarm and control settings per device into tblAlarm_CtrlLine and returns the rows
 * written. MergeAlarmControl turns the list into a parameterised VALUES table and runs one MERGE
 * keyed on idDevice. The MERGE gives every touched row one shared timestamp. It then reads those
 * rows back by that timestamp through the inherited QueryListAsync.
 */
using ClassHelper;
using Dapper;
using DatabaseEntity.dbBridge;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DatabaseAccess.dbBridge
{
    public interface IAlarmCtrlLineRepository : IdbBridgeRepository<AlarmCtrlLineEntity>
    {
        Task<List<AlarmCtrlLineEntity>> MergeAlarmControl(List<AlarmCtrlLineEntity> alarmCtrlLines);
    }

    public class AlarmCtrlLineRepository : dbBridgeRepository<AlarmCtrlLineEntity>, IAlarmCtrlLineRepository
    {
        public async Task<List<AlarmCtrlLineEntity>> MergeAlarmControl(List<AlarmCtrlLineEntity> alarmCtrlLines)
        {
            // An empty or missing list returns an empty list without touching the database.
            if (!CheckingObjectHelper.HasItem(alarmCtrlLines)) return new List<AlarmCtrlLineEntity>();

            var parameters = new DynamicParameters();
            // Each entity becomes one VALUES row whose parameters carry its index, e.g. index 1
            // gives (@idDevice1, @AlarmHigh1, ...). Values are added as interpolated strings, so a
            // null property becomes an empty string, not SQL NULL. SQL Server allows 2100
            // parameters per command, so at six per row one call holds at most 350 rows.
            var tableData = alarmCtrlLines
                .Select((q, i) =>
                {
                    parameters.Add($"idDevice{i}", $"{q.idDevice}");
                    parameters.Add($"AlarmHigh{i}", $"{q.AlarmHigh}");
                    parameters.Add($"AlarmLow{i}", $"{q.AlarmLow}");
                    parameters.Add($"AlarmAPS{i}", $"{q.AlarmAPS}");
                    parameters.Add($"ControlDevice{i}", $"{q.ControlDevice}");
                    parameters.Add($"Calib{i}", $"{q.Calib}");
                    return $" (@idDevice{i}, " +
                           $"@AlarmHigh{i}, " +
                           $"@AlarmLow{i}, " +
                           $"@AlarmAPS{i}, " +
                           $"@ControlDevice{i}, " +
                           $"@Calib{i}) ";
                })
                .ToList();
            var tableDataQuery = string.Join(", ", tableData);

            // @date_time is read once, so every updated or inserted row gets the same value and
            // the closing SELECT finds them by it; any other row already holding that exact value
            // is returned too.
            var query = $@"
DECLARE @date_time DATETIME = GETDATE();

MERGE [tblAlarm_CtrlLine] T
USING
(
    VALUES
        {tableDataQuery}
) S (idDevice, AlarmHigh, AlarmLow, AlarmAPS, ControlDevice, Calib)
ON T.idDevice = S.idDevice
WHEN MATCHED THEN
    UPDATE SET T.AlarmHigh = S.AlarmHigh,
               T.AlarmLow = S.AlarmLow,
               T.AlarmAPS = S.AlarmAPS,
               T.ControlDevice = S.ControlDevice,
               T.Calib = S.Calib,
               T.date_time = @date_time
WHEN NOT MATCHED BY TARGET THEN
    INSERT
    (
        idDevice,
        AlarmHigh,
        AlarmLow,
        AlarmAPS,
        ControlDevice,
        Calib,
        date_time
    )
    VALUES
    (S.idDevice, S.AlarmHigh, S.AlarmLow, S.AlarmAPS, S.ControlDevice, S.Calib, @date_time);

SELECT *
FROM dbo.tblAlarm_CtrlLine
WHERE date_time = @date_time;
";

            var dataInserted = await QueryListAsync(query, parameters);
            return dataInserted.ToList();
        }
    }
}
