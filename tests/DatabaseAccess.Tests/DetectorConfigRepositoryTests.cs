using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseAccess.dbKSP3;
using DatabaseAccess.ValidateHelper;
using DatabaseEntity.dbKSP3;
using Xunit;

namespace DatabaseAccess.Tests
{
    public class DetectorConfigRepositoryTests
    {
        private static List<DetectorFormulaConfigEntity> Formulas(params (decimal From, decimal To, string Formula)[] ranges)
        {
            return ranges.Select(q => new DetectorFormulaConfigEntity { FromValue = q.From, ToValue = q.To, FormulaOfValue = q.Formula }).ToList();
        }

        [Fact]
        public void Validate_RefusesMissingFormulasEmptyValuesReversedAndOverlappingRanges()
        {
            Assert.Equal("Vui lòng nhập công thức", Assert.Throws<Exception>(() => DetectorFormulaValidateHelper.Validate(Formulas())).Message);
            Assert.Contains("Vui lòng nhập giá trị cho [1-2]", Assert.Throws<Exception>(() => DetectorFormulaValidateHelper.Validate(Formulas((1, 2, "")))).Message);
            Assert.Contains("[5-1] không hợp lệ", Assert.Throws<Exception>(() => DetectorFormulaValidateHelper.Validate(Formulas((5, 1, "x")))).Message);
            // Bounds are inclusive, so [0-10] and [10-20] clash at 10, while a range that starts
            // at 10.5 passes.
            Assert.Equal("Các khoảng [0-10] bị trùng giá trị.", Assert.Throws<Exception>(() => DetectorFormulaValidateHelper.Validate(Formulas((0, 10, "x"), (10, 20, "y")))).Message);
            Assert.True(DetectorFormulaValidateHelper.Validate(Formulas((0, 10, "x"), (10.5m, 20, "y"))));
        }

        [Fact]
        public async Task SaveAsync_RefusesEmptyIDAndOverlappingFormulasBeforeConnecting()
        {
            var repository = new DetectorConfigRepository();
            StandIn.Take();

            // An ID of only whitespace counts as empty.
            var error = await Assert.ThrowsAsync<Exception>(() => repository.SaveAsync(new DetectorConfigEntity { ID = " " }, Formulas((0, 10, "x"))));
            Assert.Equal("Vui lòng nhập Tên công thức", error.Message);
            // Overlap is found even when the ranges come out of order, and nothing reaches the
            // server for either call.
            await Assert.ThrowsAsync<Exception>(() => repository.SaveAsync(new DetectorConfigEntity { ID = "CO2" }, Formulas((5, 20, "y"), (0, 10, "x"))));
            Assert.Empty(StandIn.Take());
        }

        [Fact]
        public async Task SaveAsync_ReadsInsertsAndReplacesFormulasInOneTransaction_DeleteDetectorAsyncRemovesBoth()
        {
            var repository = new DetectorConfigRepository();
            var detector = new DetectorConfigEntity { ID = "CO2" };
            StandIn.Take();

            // No detector is found, so it is inserted with State 1; old formulas are deleted by
            // IDDetector and the new ones inserted from XML, all in one transaction.
            Assert.Equal(0, await repository.SaveAsync(detector, Formulas((11, 20, "x*3"), (0, 10, "x*2"))));

            var statements = StandIn.Take();
            Assert.Equal("BEGIN TRANSACTION", statements[0].Text);
            Assert.Equal("SELECT * FROM [DetectorConfig] WHERE [ID] = @id", statements[1].Text);
            Assert.Equal("CO2", statements[1].Parameters["@id"]);
            Assert.StartsWith("INSERT INTO [DetectorConfig] ([ID], [CreateTime], [UpdateTime], [State])", statements[2].Text);
            Assert.Equal(1, statements[2].Parameters["@State"]);
            Assert.Equal("CO2", statements[3].Parameters["@IDDetector"]);
            Assert.Contains("<IDDetector>CO2</IDDetector><FromValue>0</FromValue><ToValue>10</ToValue><FormulaOfValue>x*2</FormulaOfValue>", statements[4].Text);
            Assert.Contains("INSERT INTO DetectorFormulaConfig", statements[4].Text);
            Assert.Equal("COMMIT TRANSACTION", statements[5].Text);

            Assert.Equal(0, await repository.DeleteDetectorAsync(detector));

            // Formulas are deleted before the detector, in the same transaction.
            Assert.Equal(new[] { "BEGIN TRANSACTION", "DELETE dbo.DetectorFormulaConfig WHERE IDDetector = @IDDetector;", "DELETE FROM [DetectorConfig] WHERE [ID] = @ID", "COMMIT TRANSACTION" },
                StandIn.Take().Select(q => q.Text.Trim()));
        }
    }
}
