/*
 * Row of tblConnection whose int id is a Key, so inserts leave it out.
 */
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbBridge
{
    [Table("tblConnection")]
    public class ConnectionEntity : IBaseEntity
    {
        [Key]
        public int id { get; set; }
    }
}
