/*
 * Fetches each requested device's newest tblMeasure value if it is no older than a given time.
 * FetchNewData builds a VALUES table from FetchNewDataParam entries and runs one query through
 * QueryListAsync.
 */
using DatabaseEntity.dbBridge;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using DatabaseAccess;

namespace DatabaseAccess.dbBridge
{
    public interface IMeasureRepository : IdbBridgeRepository<MeasureEntity>
    {
        Task<List<MeasureEntity>> FetchNewData(List<FetchNewDataParam> fetchNewDataParams);
    }

    public class MeasureRepository : dbBridgeRepository<MeasureEntity>, IMeasureRepository
    {
        public async Task<List<MeasureEntity>> FetchNewData(List<FetchNewDataParam> fetchNewDataParams)
        {
            // A null or empty list returns an empty list without a database call.
            if (fetchNewDataParams?.Any() != true) return new List<MeasureEntity>();

            var parameters = new DynamicParameters();
            var tableData = fetchNewDataParams
                .Select((q, i) =>
                {
                    parameters.Add($"idDevice{i}", $"{q.idDevices}");
                    // The device id is a parameter, but the time is written into the SQL text to
                    // the second, so fractions are dropped.
                    return $@" ( @idDevice{i}, N'{q.date_time:yyyy-MM-dd HH:mm:ss}' ) ";
                })
                .ToList();
            var tableDataQuery = string.Join(",\n", tableData);

            // The right join keeps every requested row; value is set only when the device's newest
            // time is at or after the requested one. E.g. D1 at 10:00 with newest 10:05, value 3,
            // gives (10:00, D1, 3); newest 09:55 gives null.
            var query_getNewData = $@"

with cte as (
  select 
    * 
  From 
    (
      VALUES 
        {tableDataQuery}
    ) tmp (idDevice, date_time)
) 
select 
  cte.date_time, 
  cte.idDevice, 
  src.value 
from 
  (
    select 
      idDevice, 
      date_time = MAX(date_time) 
    from 
      tblMeasure 
    group by 
      idDevice
  ) tblMeasureGroup 
  join tblMeasure src on tblMeasureGroup.idDevice = src.idDevice 
  and tblMeasureGroup.date_time = src.date_time 
  right join cte on cte.date_time <= tblMeasureGroup.date_time 
  and cte.idDevice = tblMeasureGroup.idDevice;

";

            var data = await QueryListAsync(query_getNewData, parameters);
            return data.AsList();
        }
    }

    public class FetchNewDataParam
    {
        public string idDevices { get; set; }
        public DateTime date_time { get; set; }
    }
}
