using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("DetectorConfig")]
    public class DetectorConfigEntity : IBaseEntity
    {
        [ExplicitKey]
        public string ID { get; set; }
        public DateTime? CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }
        public int? State { get; set; }
    }
}
