using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("ConnectionHistory")]
    public class ConnectionHistoryEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
    }
}
