/*
 * Row shape of table tblAlarm_CtrlLine. It is keyed by idDevice, which ExplicitKey marks as a key
 * the caller sets, not one the database generates. Every other column is nullable.
 */
using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbBridge
{
    [Table("tblAlarm_CtrlLine")]
    public class AlarmCtrlLineEntity : IBaseEntity
    {
        [ExplicitKey]
        public string idDevice { get; set; }
        public decimal? AlarmHigh { get; set; }
        public decimal? AlarmLow { get; set; }
        public decimal? AlarmAPS { get; set; }
        public string ControlDevice { get; set; }
        public bool? Calib { get; set; }
        public DateTime? date_time { get; set; }
    }
}
