using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseAccess.dbBridge;
using DatabaseAccess.dbKSP3;
using DatabaseEntity.dbBridge;
using DatabaseEntity.dbKSP3;
using Xunit;

namespace DatabaseAccess.Tests
{
    public class QueryRepositoryTests
    {
        [Fact]
        public async Task DeviceConfig_GetListBaseAsyncReadsActiveDevices_SaveMergesTheirXml()
        {
            var repository = new DeviceConfigRepository();
            var device = new DeviceConfigEntity { ID = Guid.NewGuid(), Position = "3", Name = "CO" };
            StandIn.Take();

            Assert.Empty(await repository.GetListBaseAsync());
            Assert.Equal(0, await repository.Save(new List<DeviceConfigEntity> { device }));

            var statements = StandIn.Take();
            // Only devices with State null or 0 are read.
            Assert.Contains("FROM dbo.DeviceConfig\nWHERE ISNULL(State, 0) = 0", statements[0].Text);
            // Properties left null get no element in the XML.
            Assert.Contains($"<root><DeviceConfigEntity><ID>{device.ID}</ID><Position>3</Position><Name>CO</Name></DeviceConfigEntity></root>", statements[1].Text);
            Assert.Contains("MERGE DeviceConfig T USING cte S\nON S.ID = T.ID", statements[1].Text);
            // A matched row keeps its stored CreateTime, and UpdateTime takes the server clock.
            Assert.Contains("SET CreateTime = T.CreateTime\n\t\t   ,UpdateTime = GETDATE()\n\t\t   , Position = S.Position\n\t\t   , Name = S.Name", statements[1].Text);
            // The insert branch leaves out ID.
            Assert.Contains("INSERT (Position,Name,Medium,AO,AG,APS,SwitchingOffType,State,CreateTime,UpdateTime)", statements[1].Text);
        }

        [Fact]
        public async Task MeasureData_GetDataByDevicesFiltersTimeAndDevices_GetLogMeasuresTakesTopRows()
        {
            var repository = new MeasureDataRepository();
            var from = new DateTime(2026, 1, 10, 7, 0, 0);
            var to = from.AddHours(1);
            var device = Guid.NewGuid();
            StandIn.Take();

            // A from later than to throws before any statement is sent, which is why only three
            // statements are counted.
            await Assert.ThrowsAsync<ArgumentException>(() => repository.GetDataByDevices(to, from, null));
            Assert.Empty(await repository.GetDataByDevices(from, to, new[] { device }));
            Assert.Empty(await repository.GetDataByDevices(from, to, null));
            Assert.Empty(await repository.GetLogMeasures(5));

            var statements = StandIn.Take();
            Assert.Equal(3, statements.Length);
            // Device IDs are written into the text as quoted literals, while the time bounds go as
            // parameters.
            Assert.Contains($"AND IDDevice IN ( '{device}' )", statements[0].Text);
            Assert.Equal(from, statements[0].Parameters["@from"]);
            Assert.Equal(to, statements[0].Parameters["@to"]);
            // A null device list drops the device filter.
            Assert.DoesNotContain("IDDevice IN", statements[1].Text);
            Assert.Contains("select TOP 5", statements[2].Text);
        }

        [Fact]
        public async Task SettingApp_MergeSendsEachSettingAsParameters()
        {
            StandIn.Take();

            // Merge with no settings sends nothing, so the single statement comes from the second
            // call.
            Assert.Equal(0, await new SettingAppRepository().Merge());
            Assert.Equal(0, await new SettingAppRepository().Merge(new SettingAppEntity { Key = "Language", Value = "vi" }));

            var statement = StandIn.Take().Single();
            Assert.Contains("VALUES  (@Key0, @Value0, @Metadata0) ", statement.Text);
            // The Metadata left unset goes as an empty string.
            Assert.Equal(new object[] { "Language", "vi", "" }, statement.Parameters.Values);
        }

        [Fact]
        public async Task Bridge_MergeAlarmControlAndFetchNewData()
        {
            StandIn.Take();

            Assert.Empty(await new AlarmCtrlLineRepository().MergeAlarmControl(new List<AlarmCtrlLineEntity>
            {
                new AlarmCtrlLineEntity { idDevice = "D1", AlarmHigh = 5.5m, Calib = true },
            }));
            Assert.Empty(await new MeasureRepository().FetchNewData(new List<FetchNewDataParam>
            {
                new FetchNewDataParam { idDevices = "D1", date_time = new DateTime(2026, 1, 10, 7, 0, 0) },
            }));

            var statements = StandIn.Take();
            Assert.Contains("MERGE [tblAlarm_CtrlLine] T", statements[0].Text);
            // Values go as strings: 5.5 as "5.5", true as "True", and unset fields as "".
            Assert.Equal(new object[] { "D1", "5.5", "", "", "", "True" }, statements[0].Parameters.Values);
            // date_time is written into the text as a yyyy-MM-dd HH:mm:ss literal, while idDevice
            // goes as a parameter.
            Assert.Contains("( @idDevice0, N'2026-01-10 07:00:00' )", statements[1].Text);
            Assert.Equal("D1", statements[1].Parameters["@idDevice0"]);
        }
    }
}
