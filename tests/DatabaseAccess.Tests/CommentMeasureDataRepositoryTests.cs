using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseAccess.dbKSP3;
using DatabaseEntity.dbKSP3;
using Xunit;

namespace DatabaseAccess.Tests
{
    public class CommentMeasureDataRepositoryTests
    {
        /// <summary>
        /// All comments share one device, so each result lands in the same group.
        /// </summary>
        private static readonly Guid Device = Guid.NewGuid();

        private static CommentMeasureDataEntity Comment(string text, string from, string to, string updateTime, bool isDelete = false)
        {
            return new CommentMeasureDataEntity
            {
                ID = Guid.NewGuid(),
                IDDevice = Device,
                Comment = text,
                FromTime = DateTime.Parse(from),
                ToTime = DateTime.Parse(to),
                UpdateTime = DateTime.Parse(updateTime),
                IsDelete = isDelete,
            };
        }

        /// <summary>
        /// Each comment is formatted as "text MM-dd HH:mm-MM-dd HH:mm" so the expected arrays read
        /// as time ranges.
        /// </summary>
        private static string[] Describe(IEnumerable<CommentMeasureDataEntity> comments)
        {
            return comments.Select(q => $"{q.Comment} {q.FromTime:MM-dd HH:mm}-{q.ToTime:MM-dd HH:mm}").ToArray();
        }

        [Fact]
        public void MergeSource_NewerCommentsCutOlderOnes_InTimeOrder()
        {
            // "old" spans 01-10 07:00 to 02-09 10:00, and A and B have later UpdateTimes, so they
            // cut it into 07:00-08:00, 09:00-02-09 08:00 and 09:00-10:00, listed in time order.
            var comments = new[]
            {
                Comment("old", "2026-01-10 07:00", "2026-02-09 10:00", "2026-03-01"),
                Comment("A", "2026-01-10 08:00", "2026-01-10 09:00", "2026-03-02"),
                Comment("B", "2026-02-09 08:00", "2026-02-09 09:00", "2026-03-03"),
            };

            var result = new CommentMeasureDataRepository().MergeSource(comments);

            Assert.Equal(new[]
            {
                "old 01-10 07:00-01-10 08:00",
                "A 01-10 08:00-01-10 09:00",
                "old 01-10 09:00-02-09 08:00",
                "B 02-09 08:00-02-09 09:00",
                "old 02-09 09:00-02-09 10:00",
            }, Describe(result[Device]));
        }

        [Fact]
        public void JoinSource_DeletedCommentsCutAnOlderOne_EvenWhenTheyShareAStart()
        {
            // The deleted hour 09:00-10:00 is removed from "old" and is not returned itself, which
            // leaves two pieces.
            var comments = new[]
            {
                Comment("old", "2026-01-10 08:00", "2026-01-10 12:00", "2026-03-01"),
                Comment("deleted", "2026-01-10 09:00", "2026-01-10 10:00", "2026-03-02", isDelete: true),
            };

            var result = new CommentMeasureDataRepository().JoinSource(comments);

            Assert.Equal(new[] { "old 01-10 08:00-01-10 09:00", "old 01-10 10:00-01-10 12:00" }, Describe(result[Device]));

            // Both deleted comments start at 08:00 together with "old". The one ending at 12:00
            // still cuts, so only 12:00-13:00 is left.
            comments = new[]
            {
                Comment("old", "2026-01-10 08:00", "2026-01-10 13:00", "2026-03-01"),
                Comment("deleted", "2026-01-10 08:00", "2026-01-10 10:00", "2026-03-02", isDelete: true),
                Comment("deleted", "2026-01-10 08:00", "2026-01-10 12:00", "2026-03-03", isDelete: true),
            };

            result = new CommentMeasureDataRepository().JoinSource(comments);

            Assert.Equal(new[] { "old 01-10 12:00-01-10 13:00" }, Describe(result[Device]));
        }

        [Fact]
        public void AdjustTimeSource_SwapsReversedTimes()
        {
            // From is later than To, so the two are swapped.
            var comments = new[] { Comment("x", "2026-01-10 09:00", "2026-01-10 08:00", "2026-03-01") };

            Assert.Equal(new[] { "x 01-10 08:00-01-10 09:00" }, Describe(new CommentMeasureDataRepository().AdjustTimeSource(comments)));
        }

        [Fact]
        public async Task SaveComment_InsertsTheAdjustedListThroughXml_GetCommentMatchesEveryOverlapAndNeedsIDDevice()
        {
            var repository = new CommentMeasureDataRepository();
            StandIn.Take();

            await repository.SaveComment(new List<CommentMeasureDataEntity> { Comment("x", "2026-01-10 09:00", "2026-01-10 08:00", "2026-03-01") });

            var statement = StandIn.Take().Single().Text;
            Assert.Contains("--INSERT LIST TO CommentMeasureData", statement);
            // The reversed input is stored as 08:00 to 09:00.
            Assert.Contains("<FromTime>2026-01-10T08:00:00</FromTime><ToTime>2026-01-10T09:00:00</ToTime>", statement);
            Assert.Contains("INSERT INTO CommentMeasureData\n(Comment,DevicePosition,CommentBy,FromTime,ToTime,UpdateTime,IDDevice,IsDelete)\nSELECT", statement);

            Assert.Empty(await repository.GetComment(new List<CommentMeasureDataEntity> { Comment("x", "2026-01-10 08:00", "2026-01-10 09:00", "2026-03-01") }));
            // A match is made when either end of a stored comment falls inside the requested
            // range.
            Assert.Contains("OR S.FromTime BETWEEN T.FromTime AND T.ToTime", StandIn.Take().Single().Text);

            // A comment without IDDevice throws before any statement is sent.
            var error = await Assert.ThrowsAsync<Exception>(() => repository.GetComment(new List<CommentMeasureDataEntity> { new CommentMeasureDataEntity() }));
            Assert.Equal("Please provider IDDevice, make sure it not null!", error.Message);
            Assert.Empty(StandIn.Take());
        }
    }
}
