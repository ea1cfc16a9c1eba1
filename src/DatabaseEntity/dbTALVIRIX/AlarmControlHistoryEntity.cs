using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbTALVIRIX
{
    [Table("AlarmControlHistory")]
    public class AlarmControlHistoryEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
    }
}
