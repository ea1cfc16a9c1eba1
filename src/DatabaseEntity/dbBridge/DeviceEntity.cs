/*
 * Row of tblDevice holding only its caller-assigned string key, idDevice.
 */
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbBridge
{
    [Table("tblDevice")]
    public class DeviceEntity : IBaseEntity
    {
        [ExplicitKey]
        public string idDevice { get; set; }
    }
}
