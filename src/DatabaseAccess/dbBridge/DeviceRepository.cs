/*
 * Repository for DeviceEntity rows that uses only the inherited dbBridgeRepository operations.
 */
using DatabaseEntity.dbBridge;

namespace DatabaseAccess.dbBridge
{
    public interface IDeviceRepository : IdbBridgeRepository<DeviceEntity>
    {
    }

    public class DeviceRepository : dbBridgeRepository<DeviceEntity>, IDeviceRepository
    {
    }
}
