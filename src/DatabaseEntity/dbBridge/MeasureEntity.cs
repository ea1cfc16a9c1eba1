/*
 * Row of tblMeasure with a device id, a timestamp and a value, and no property marked as key.
 */
using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbBridge
{
    [Table("tblMeasure")]
    public class MeasureEntity : IBaseEntity
    {
        public string idDevice { get; set; }
        public DateTime? date_time { get; set; }
        public decimal? value { get; set; }
    }
}
