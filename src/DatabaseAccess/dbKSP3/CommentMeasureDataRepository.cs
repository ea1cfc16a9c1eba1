/*
 * Reads and writes time-ranged comments on measurement devices and resolves overlapping comments
 * per device. GetComment fetches stored comments that overlap the requested ranges and passes them
 * through MergeSource. SaveComment swaps reversed ranges with AdjustTimeSource before inserting.
 * MergeSource and JoinSource both group comments by device, walk them newest first by UpdateTime,
 * and cut each older range around time already claimed, changing FromTime on the passed-in
 * entities as they go. MergeSource lets every newer comment, deleted or not, claim time and then
 * drops deleted ones; JoinSource lets only deleted comments claim time and keeps every surviving
 * piece.
 */
using DatabaseEntity.dbKSP3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using ClassHelper;

namespace DatabaseAccess.dbKSP3
{
    public interface ICommentMeasureDataRepository : IDbKsp3Repository<CommentMeasureDataEntity>
    {
        Task<Dictionary<Guid, List<CommentMeasureDataEntity>>> GetComment(List<CommentMeasureDataEntity> comments);

        Dictionary<Guid, List<CommentMeasureDataEntity>> MergeSource(IEnumerable<CommentMeasureDataEntity> comments);

        Dictionary<Guid, List<CommentMeasureDataEntity>> JoinSource(IEnumerable<CommentMeasureDataEntity> comments);

        Task<int> SaveComment(List<CommentMeasureDataEntity> comments);
    }

    public class CommentMeasureDataRepository : DbKsp3Repository<CommentMeasureDataEntity>, ICommentMeasureDataRepository
    {
        public async Task<Dictionary<Guid, List<CommentMeasureDataEntity>>> GetComment(List<CommentMeasureDataEntity> comments)
        {
            // With nothing to look up, an empty map comes back without a database call.
            if (!comments.HasItem())
                return new Dictionary<Guid, List<CommentMeasureDataEntity>>();

            // Every requested range must name a device, since the join below matches on IDDevice;
            // a single missing value fails the whole call.
            if (comments.Any(q => !q.IDDevice.HasValue))
                throw new Exception("Please provider IDDevice, make sure it not null!");


            var cte = CreateTableCTEQuery(comments, "cte", "GET COMMENTS");

            // The three BETWEEN tests together select stored rows that overlap a requested range:
            // the stored start inside it, the stored end inside it, or the requested start inside
            // the stored row, which covers a stored row enclosing the request. Example: a request
            // for 10:00-11:00 matches a stored 09:00-12:00 only through the third test.
            var queryGet = $@"
{cte}
SELECT T.*
FROM dbo.CommentMeasureData T
    JOIN cte S
        ON S.IDDevice = T.IDDevice
           AND
           (
               T.FromTime BETWEEN S.FromTime AND S.ToTime
               OR T.ToTime BETWEEN S.FromTime AND S.ToTime
               OR S.FromTime BETWEEN T.FromTime AND T.ToTime
           )
ORDER BY S.IDDevice,
         S.UpdateTime ASC;
";
            var data = await this.QueryListAsync(queryGet);
            // MergeSource sorts by UpdateTime itself, so the ORDER BY above does not decide which
            // comment wins an overlap.
            var dataComments = MergeSource(data);

            return dataComments;
        }

        public async Task<int> SaveComment(List<CommentMeasureDataEntity> comments)
        {
            if (!comments.HasItem())
                return 0;

            // Ranges given end-first are swapped, so a saved row with both times set never has
            // FromTime after ToTime.
            comments = AdjustTimeSource(comments);

            return await InsertListAsync(comments);
        }

        /// <summary>
        /// The swap edits each entity in place and returns them in a new list, so the caller's
        /// objects change too. If either time is null, the comparison is false and the row is left
        /// as is.
        /// </summary>
        public List<CommentMeasureDataEntity> AdjustTimeSource(IEnumerable<CommentMeasureDataEntity> comments)
        {
            return comments.Select(q =>
            {
                if (q.FromTime > q.ToTime)
                {
                    var tmp = q.FromTime;
                    q.FromTime = q.ToTime;
                    q.ToTime = tmp;
                }
                return q;
            }).ToList();
        }

        public Dictionary<Guid, List<CommentMeasureDataEntity>> MergeSource(IEnumerable<CommentMeasureDataEntity> comments)
        {
            // Ordering before grouping keeps each device's comments in UpdateTime order, so
            // Reverse below visits the newest first.
            var dataByDevice = comments
                    .OrderBy(q => q.UpdateTime)
                    .GroupBy(q => q.IDDevice);

            var result = new Dictionary<Guid, List<CommentMeasureDataEntity>>();

            foreach (var commentsSource in dataByDevice)
            {
                // Comments without a device are left out of the result.
                if (commentsSource.Key == null)
                    continue;

                // Holds the ranges accepted so far, keyed by start-end text. The yyyy.MM.dd
                // HH:mm:ss format sorts the same way as time, so Values run in start order.
                var newComments = new SortedList<string, CommentMeasureDataEntity>();
                foreach (var newComment in commentsSource.Reverse())
                {
                    var addItems = new List<CommentMeasureDataEntity>();

                    if (newComment.FromTime == newComment.ToTime)
                    {
                        // A point comment survives only if no newer accepted range contains its
                        // instant.
                        var canAdd = !newComments.Values.Any(q => CompareHelper.IsBetween(newComment.FromTime, q.FromTime, q.ToTime));
                        if (canAdd)
                            addItems.Add(newComment);
                    }
                    else
                    {
                        // Example: an accepted newer 10:00-11:00 and an older 09:00-12:00. The
                        // newer start lies inside the older range, so a new fragment 09:00-10:00
                        // is added and FromTime moves to 11:00. After the loop, 11:00-12:00
                        // remains and is kept as well.
                        foreach (var newDataItem in newComments.Values)
                        {
                            var isInBetween = CompareHelper.IsBetween(newDataItem.FromTime, newComment.FromTime, newComment.ToTime)
                                || CompareHelper.IsBetween(newDataItem.ToTime, newComment.FromTime, newComment.ToTime);
                            if (isInBetween)
                            {
                                if (newComment.FromTime < newDataItem.FromTime)
                                    addItems.Add(new CommentMeasureDataEntity
                                    {
                                        ID = Guid.NewGuid(),
                                        Comment = newComment.Comment,
                                        FromTime = newComment.FromTime,
                                        ToTime = newDataItem.FromTime,
                                        DevicePosition = newComment.DevicePosition,
                                        IDDevice = newComment.IDDevice,
                                        IsDelete = newComment.IsDelete,
                                        UpdateTime = newComment.UpdateTime,
                                        CommentBy = newComment.CommentBy,
                                    });

                                // The part covered by the newer range is skipped by moving the
                                // start to that range's end.
                                newComment.FromTime = newDataItem.ToTime;
                            }
                            else if (CompareHelper.IsBetween(newComment.FromTime, newDataItem.FromTime, newDataItem.ToTime))
                            {
                                // The current range starts inside a newer range, so its start is
                                // pushed past it and the walk stops.
                                newComment.FromTime = newDataItem.ToTime;
                                break;
                            }

                            // The walk stops at the first accepted range that outlasts the current
                            // one.
                            if (newComment.ToTime < newDataItem.ToTime)
                            {
                                break;
                            }
                        }

                        // What is left after the cuts is kept as the changed original entity. A
                        // fully covered range ends with FromTime at or past ToTime and is dropped.
                        if (newComment.FromTime < newComment.ToTime)
                        {
                            addItems.Add(newComment);
                        }
                    }

                    foreach (var addItem in addItems)
                    {
                        var key = $"{(addItem.FromTime.FormatDateTime("yyyy.MM.dd HH:mm:ss"))}-{(addItem.ToTime.FormatDateTime("yyyy.MM.dd HH:mm:ss"))}";

                        // A later item with the same start-end text replaces the one already
                        // stored.
                        if (newComments.ContainsKey(key))
                            newComments[key] = addItem;
                        else
                            newComments.Add(key, addItem);
                    }

                }
                // Deleted comments have already claimed their time, so dropping them here hides
                // any older comments they cover.
                var dataItems = newComments.Values.Where(q => !q.IsDelete.GetValueOrDefault()).ToList();

                result.Add(commentsSource.Key.Value, dataItems);
            }

            return result;
        }

        public Dictionary<Guid, List<CommentMeasureDataEntity>> JoinSource(IEnumerable<CommentMeasureDataEntity> comments)
        {
            var dataByDevice = comments
                    .OrderBy(q => q.UpdateTime)
                    .GroupBy(q => q.IDDevice);

            var result = new Dictionary<Guid, List<CommentMeasureDataEntity>>();

            foreach (var commentsSource in dataByDevice)
            {
                if (commentsSource.Key == null)
                    continue;

                var dataItems = new List<CommentMeasureDataEntity>();
                var newComments = new SortedList<(DateTime, DateTime?), CommentMeasureDataEntity>();
                var reverseComments = commentsSource.Reverse().ToList();

                foreach (var newComment in reverseComments)
                {
                    // Deleted comments only mark time as taken and never appear in the result. One
                    // without a FromTime claims nothing.
                    if (newComment.IsDelete == true)
                    {
                        if (newComment.FromTime != null)
                            newComments[(newComment.FromTime.Value, newComment.ToTime)] = newComment;
                    }
                    else
                    {
                        // Non-deleted pieces are never stored in newComments, so they don't cut
                        // one another; only deletions cut them.
                        var addItems = new List<CommentMeasureDataEntity>();

                        if (newComment.FromTime == newComment.ToTime)
                        {
                            var canAdd = !newComments.Values.Any(q => CompareHelper.IsBetween(newComment.FromTime, q.FromTime, q.ToTime));
                            if (canAdd)
                                addItems.Add(newComment);
                        }
                        else
                        {
                            foreach (var newDataItem in newComments.Values)
                            {
                                var isInBetween = CompareHelper.IsBetween(newDataItem.FromTime, newComment.FromTime, newComment.ToTime)
                                    || CompareHelper.IsBetween(newDataItem.ToTime, newComment.FromTime, newComment.ToTime);
                                if (isInBetween)
                                {
                                    if (newComment.FromTime < newDataItem.FromTime)
                                        addItems.Add(new CommentMeasureDataEntity
                                        {
                                            ID = newComment.ID,
                                            Comment = newComment.Comment,
                                            FromTime = newComment.FromTime,
                                            ToTime = newDataItem.FromTime,
                                            DevicePosition = newComment.DevicePosition,
                                            IDDevice = newComment.IDDevice,
                                            IsDelete = newComment.IsDelete,
                                            UpdateTime = newComment.UpdateTime,
                                            CommentBy = newComment.CommentBy,
                                        });

                                    newComment.FromTime = newDataItem.ToTime;
                                }
                                else if (CompareHelper.IsBetween(newComment.FromTime, newDataItem.FromTime, newDataItem.ToTime))
                                {
                                    newComment.FromTime = newDataItem.ToTime;
                                    break;
                                }

                                if (newComment.ToTime < newDataItem.ToTime)
                                {
                                    break;
                                }
                            }

                            if (newComment.FromTime < newComment.ToTime)
                            {
                                addItems.Add(newComment);
                            }
                        }

                        // All pieces of one comment share its UpdateTime, so the stable sort keeps
                        // their order. The list stays in newest-comment-first order.
                        dataItems.AddRange(addItems.OrderByDescending(q => q.UpdateTime));

                    }

                }

                result.Add(commentsSource.Key.Value, dataItems);
            }

            return result;
        }
    }
}
