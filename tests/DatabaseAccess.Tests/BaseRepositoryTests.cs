using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DatabaseAccess.dbKSP3;
using DatabaseEntity.dbKSP3;
using Xunit;

namespace DatabaseAccess.Tests
{
    /// <summary>
    /// These tests run against the server started by StandIn, so every statement a repository sends
    /// can be read back with StandIn.Take and checked as text and parameters.
    /// </summary>
    public class BaseRepositoryTests
    {
        [Fact]
        public void CreateTableCTEQuery_WritesEntitiesAsXmlAndCastsColumnsByType()
        {
            var comments = new List<CommentMeasureDataEntity>
            {
                new CommentMeasureDataEntity { Comment = "it's", FromTime = new DateTime(2026, 1, 10, 7, 0, 0) },
            };

            var query = BaseRepository<CommentMeasureDataEntity>.CreateTableCTEQuery(comments, "src", "NOTE").ToString();

            Assert.Contains("--NOTE", query);
            // The unset ID is written as the empty Guid and the apostrophe is doubled, so the XML
            // stays inside one N'...' literal; IsDelete has no element here, yet its column is
            // still selected below.
            Assert.Contains("DECLARE @xml XML = N'<root><CommentMeasureDataEntity><ID>00000000-0000-0000-0000-000000000000</ID>"
                + "<Comment>it''s</Comment><FromTime>2026-01-10T07:00:00</FromTime></CommentMeasureDataEntity></root>';", query);
            Assert.Contains("WITH src", query);
            Assert.Contains("[Comment] = t.c.value('Comment[1]', 'NVARCHAR(MAX)')", query);
            // DateTime columns are read from XML as DATETIMEOFFSET and cast to DATETIME, so the
            // ISO text with a T separator parses.
            Assert.Contains("[FromTime] = CAST( t.c.value('FromTime[1]', 'DATETIMEOFFSET') AS DATETIME)", query);
            // IsDelete is read as NVARCHAR(MAX), the same as the string column.
            Assert.Contains("[IsDelete] = t.c.value('IsDelete[1]', 'NVARCHAR(MAX)')", query);
            Assert.Contains("FROM @xml.nodes('root/CommentMeasureDataEntity') t(c)", query);
        }

        [Fact]
        public async Task Crud_BuildsStatementsFromTableAndKeyAttributes_AndListFormsRunPerItem()
        {
            var repository = new DeviceConfigRepository();
            var first = new DeviceConfigEntity { ID = Guid.NewGuid(), Position = "1", AO = 2.5m };
            var second = new DeviceConfigEntity { ID = Guid.NewGuid(), Position = "2" };
            // Take clears statements left by earlier tests, so the indices below count only this
            // test's calls.
            StandIn.Take();

            // The test server returns no rows, so the insert gives 0, the reads give null or
            // empty, and update and delete give false.
            Assert.Equal(0, await repository.InsertAsync(first));
            Assert.Null(await repository.GetAsync(first.ID));
            Assert.Empty(await repository.GetListAsync());
            Assert.False(await repository.UpdateAsync(first));
            Assert.False(await repository.DeleteAsync(first));
            var statements = StandIn.Take();

            // The key column ID is left out of the INSERT and used only in the WHERE of the
            // SELECT, UPDATE and DELETE.
            Assert.Equal("INSERT INTO [DeviceConfig] ([Position], [Name], [Medium], [AO], [AG], [APS], [SwitchingOffType], [State], [CreateTime], [UpdateTime]) "
                + "VALUES (@Position, @Name, @Medium, @AO, @AG, @APS, @SwitchingOffType, @State, @CreateTime, @UpdateTime)", statements[0].Text);
            Assert.Equal(2.5m, statements[0].Parameters["@AO"]);
            Assert.Equal("SELECT * FROM [DeviceConfig] WHERE [ID] = @id", statements[1].Text);
            Assert.Equal(first.ID, statements[1].Parameters["@id"]);
            Assert.Equal("SELECT * FROM [DeviceConfig]", statements[2].Text);
            Assert.StartsWith("UPDATE [DeviceConfig] SET [Position] = @Position, [Name] = @Name,", statements[3].Text);
            Assert.EndsWith("[UpdateTime] = @UpdateTime WHERE [ID] = @ID", statements[3].Text);
            Assert.Equal("DELETE FROM [DeviceConfig] WHERE [ID] = @ID", statements[4].Text);
            Assert.Equal(first.ID, statements[4].Parameters["@ID"]);

            Assert.False(await repository.UpdateListAsync(new List<DeviceConfigEntity> { first, second }));
            Assert.False(await repository.DeleteListAsync(new List<DeviceConfigEntity> { first, second }));
            statements = StandIn.Take();

            // The list forms send one statement per item, in list order, with the parameter taken
            // from each item's ID.
            Assert.Equal(new object[] { first.ID, second.ID, first.ID, second.ID }, statements.Select(q => q.Parameters["@ID"]));
            Assert.All(statements.Take(2), q => Assert.StartsWith("UPDATE [DeviceConfig]", q.Text));
            Assert.All(statements.Skip(2), q => Assert.StartsWith("DELETE FROM [DeviceConfig]", q.Text));
        }

        [Fact]
        public async Task GetByAsync_ExpandsTheInList()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            StandIn.Take();

            Assert.Empty(await new DeviceConfigRepository().GetByAsync("Device]Config", "ID", ids));

            var statement = StandIn.Take().Single();
            // The ] in the table name is doubled inside the brackets, and each value gets its own
            // parameter, numbered from 1.
            Assert.Equal(" SELECT * FROM dbo.[Device]]Config] WHERE ID IN (@values1,@values2); ", statement.Text);
            Assert.Equal(ids.Cast<object>(), statement.Parameters.Values);
        }

        [Fact]
        public async Task UseTransactionAsync_CommitsOnTrue_RollsBackLogsAndReturnsFalseWhenActionThrows()
        {
            var repository = new SettingAppRepository();
            StandIn.Take();

            // ExecuteAsync returns 0 here, so the action returns true and the transaction is
            // committed.
            Assert.True(await repository.UseTransactionAsync(async tran => await repository.ExecuteAsync("DELETE dbo.SettingApp", transaction: tran) == 0));
            Assert.Equal(new[] { "BEGIN TRANSACTION", "DELETE dbo.SettingApp", "COMMIT TRANSACTION" }, StandIn.Take().Select(q => q.Text));

            // Errors from a failed action are written to Console.Error, so it is captured here and
            // restored in finally so later tests keep the real stream.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            try
            {
                Assert.False(await repository.UseTransactionAsync(tran => throw new InvalidOperationException("mất kết nối")));
                Assert.False(await repository.UseTransactionAsync(tran =>
                {
                    // Closing the connection before throwing checks that a rollback is still sent
                    // and the error is still logged.
                    tran.Connection.Close();
                    throw new InvalidOperationException("đã đóng kết nối");
                }));
            }
            finally
            {
                Console.SetError(error);
            }
            // Both failures roll back and neither commits.
            Assert.Equal(new[] { "BEGIN TRANSACTION", "ROLLBACK TRANSACTION", "BEGIN TRANSACTION", "ROLLBACK TRANSACTION" }, StandIn.Take().Select(q => q.Text));
            Assert.Contains("mất kết nối", log.ToString());
            Assert.Contains("đã đóng kết nối", log.ToString());
        }
    }
}
