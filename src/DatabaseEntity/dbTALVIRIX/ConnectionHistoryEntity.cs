using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbTALVIRIX
{
    [Table("ConnectionHistory")]
    public class ConnectionHistoryEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
    }
}
