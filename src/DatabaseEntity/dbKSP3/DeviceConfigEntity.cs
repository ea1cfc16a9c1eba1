using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("DeviceConfig")]
    public class DeviceConfigEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
        public string Position { get; set; }
        public string Name { get; set; }
        public string Medium { get; set; }
        public decimal? AO { get; set; }
        public decimal? AG { get; set; }
        public decimal? APS { get; set; }
        public int? SwitchingOffType { get; set; }
        public int? State { get; set; }
        public DateTime? CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
