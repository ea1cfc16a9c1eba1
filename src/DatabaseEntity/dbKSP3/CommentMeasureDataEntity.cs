using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("CommentMeasureData")]
    public class CommentMeasureDataEntity : IBaseEntity
    {
        [Key]
        public Guid ID { get; set; }
        public string Comment { get; set; }
        public string DevicePosition { get; set; }
        public string CommentBy { get; set; }
        public DateTime? FromTime { get; set; }
        public DateTime? ToTime { get; set; }
        public DateTime? UpdateTime { get; set; }
        public Guid? IDDevice { get; set; }
        public bool? IsDelete { get; set; }
    }
}
