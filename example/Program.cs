/*
 * Runs the dbKSP3 repositories in sequence from a console: saves a detector with two formula
 * ranges, attempts a second detector whose ranges overlap, merges two settings and counts the
 * devices that GetListBaseAsync returns. Each call is awaited before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseAccess.dbKSP3;
using DatabaseEntity.dbKSP3;

namespace Example
{
    public class Program
    {
        public static async Task Main()
        {
            var detectors = new DetectorConfigRepository();
            var rows = await detectors.SaveAsync(new DetectorConfigEntity { ID = "CO2" }, new List<DetectorFormulaConfigEntity>
            {
                new DetectorFormulaConfigEntity { FromValue = 0, ToValue = 10, FormulaOfValue = "x*2" },
                new DetectorFormulaConfigEntity { FromValue = 11, ToValue = 20, FormulaOfValue = "x*3" },
            });
            Console.WriteLine($"SaveAsync CO2: {rows} rows");

            // The CH4 ranges overlap, 0 to 10 and 5 to 20. Any exception from this save is caught
            // and only its message is printed, so the demo carries on.
            try
            {
                await detectors.SaveAsync(new DetectorConfigEntity { ID = "CH4" }, new List<DetectorFormulaConfigEntity>
                {
                    new DetectorFormulaConfigEntity { FromValue = 0, ToValue = 10, FormulaOfValue = "x" },
                    new DetectorFormulaConfigEntity { FromValue = 5, ToValue = 20, FormulaOfValue = "x/2" },
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"SaveAsync CH4 refused: {ex.Message}");
            }

            rows = await new SettingAppRepository().Merge(
                new SettingAppEntity { Key = "RefreshSeconds", Value = "5" },
                new SettingAppEntity { Key = "Language", Value = "vi", Metadata = "UI" });
            Console.WriteLine($"Merge settings: {rows} rows");

            var devices = await new DeviceConfigRepository().GetListBaseAsync();
            // The result is copied into a List only to read its Count.
            Console.WriteLine($"Active devices: {new List<DeviceConfigEntity>(devices).Count}");
        }
    }
}
