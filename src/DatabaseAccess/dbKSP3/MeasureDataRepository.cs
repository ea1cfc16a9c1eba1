/*
 * Reads MeasureData rows in two ways: by time range with an optional device list, or as the latest
 * rows with a non-zero ChartCase. The nested Query class only builds SQL text; the repository
 * methods pass it, with any parameters, to the inherited QueryListAsync.
 */
using ClassHelper;

using DatabaseEntity.dbKSP3;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DatabaseAccess.dbKSP3
{

    public interface IMeasureDataRepository : IDbKsp3Repository<MeasureDataEntity>
    {
        Task<IEnumerable<MeasureDataEntity>> GetDataByDevices(DateTime from, DateTime to, IEnumerable<Guid> idDevice);

        Task<IEnumerable<MeasureDataEntity>> GetLogMeasures(int topRow);
    }

    public class MeasureDataRepository : DbKsp3Repository<MeasureDataEntity>, IMeasureDataRepository
    {
        public class Query
        {
            public static string GetDataByDevices(IEnumerable<Guid> idDevices)
            {
                // Each Guid is written inline between quotes. When idDevices is null, or the
                // joined text is empty, the IN condition is dropped and every device matches.
                var strDevices = idDevices != null ? TextFormatHelper.StringJoin(idDevices.Select(q => $@"'{q}'"), ",") : null;
                var idDevicesCondition = string.IsNullOrEmpty(strDevices) ? string.Empty : $@"AND IDDevice IN ( {strDevices} )";

                // BETWEEN includes both ends, and a row must fall in the range on both
                // Copydate_time and CreateTime; results come newest first.
                return $@"
select 
	Copydate_time, 
	CreateTime, 
	IDDevice, 
	RawValue, 
	Value, 
	APSValue, 
	Central, 
	AO_Alarm, 
	AG_Alarm, 
	APS_Alarm, 
	UW_Alarm,
	LockControlState1, 
	LockControlState2, 
	CalibMode,
    ChartCase
from [dbo].[MeasureData]
where 
    Copydate_time between @from and @to
    AND CreateTime between @from and @to
    {idDevicesCondition}
order by Copydate_time DESC
";
            }

            public static string GetLogMeasures(int topRow)
            {
                // The inner query takes the newest topRow rows and the outer one puts them oldest
                // first: rows at 10:01 to 10:05 with topRow 3 return 10:03, 10:04, 10:05.
                // ChartCase != 0 also excludes rows whose ChartCase is NULL.
                return $@"
SELECT * FROM (
    select TOP {topRow}
	    Copydate_time, 
	    CreateTime, 
	    IDDevice, 
	    RawValue, 
	    Value, 
	    APSValue, 
	    Central, 
	    AO_Alarm, 
	    AG_Alarm, 
	    APS_Alarm, 
	    UW_Alarm,
	    LockControlState1, 
	    LockControlState2, 
	    CalibMode,
        ChartCase
    from [dbo].[MeasureData]
    where ChartCase != 0
    order by Copydate_time DESC
) s
order by Copydate_time ASC
";
            }
        }

        public async Task<IEnumerable<MeasureDataEntity>> GetDataByDevices(DateTime from, DateTime to, IEnumerable<Guid> idDevice)
        {
            // Equal from and to are allowed and match a single instant.
            if (from > to) throw new ArgumentException("from and to have not valid value!");

            var query = Query.GetDataByDevices(idDevice);
            var param = new
            {
                from,
                to
            };

            return await QueryListAsync(query, param: param);
        }

        public async Task<IEnumerable<MeasureDataEntity>> GetLogMeasures(int topRow)
        {
            var query = Query.GetLogMeasures(topRow);
            return await QueryListAsync(query);
        }
    }
}
