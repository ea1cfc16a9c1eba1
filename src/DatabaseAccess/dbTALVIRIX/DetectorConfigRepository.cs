using ClassHelper;

using DatabaseEntity.dbTALVIRIX;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DatabaseAccess.dbTALVIRIX
{
    public interface ICommentMeasureDataRepository : IDbKsp3Repository<CommentMeasureDataEntity>
    {
        Task<Dictionary<Guid, List<CommentMeasureDataEntity>>> GetComment(List<CommentMeasureDataEntity> comments);

        Dictionary<Guid, List<CommentMeasureDataEntity>> MergeSource(IEnumerable<CommentMeasureDataEntity> comments);

        Dictionary<Guid, List<CommentMeasureDataEntity>> JoinSource(IEnumerable<CommentMeasureDataEntity> comments);

        Task<int> SaveComment(List<CommentMeasureDataEntity> comments);
    }
}
