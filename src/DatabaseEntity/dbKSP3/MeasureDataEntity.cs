using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("MeasureData")]
    public class MeasureDataEntity : IBaseEntity
    {
        public DateTime? Copydate_time { get; set; }
        public DateTime? CreateTime { get; set; }
        public Guid? IDDevice { get; set; }
        public decimal? RawValue { get; set; }
        public decimal? Value { get; set; }
        public decimal? APSValue { get; set; }
        public bool? Central { get; set; }
        public bool? AO_Alarm { get; set; }
        public bool? AG_Alarm { get; set; }
        public bool? APS_Alarm { get; set; }
        public bool? UW_Alarm { get; set; }
        public bool? LockControlState1 { get; set; }
        public bool? LockControlState2 { get; set; }
        public bool? CalibMode { get; set; }
        public int? ChartCase { get; set; }
    }
}
