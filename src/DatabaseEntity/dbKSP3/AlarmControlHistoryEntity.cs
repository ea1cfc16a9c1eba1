using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("AlarmControlHistory")]
    public class AlarmControlHistoryEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
    }
}
