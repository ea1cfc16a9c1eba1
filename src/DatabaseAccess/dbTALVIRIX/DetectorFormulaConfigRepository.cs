using ClassHelper;

using DatabaseAccess;
using DatabaseEntity.dbTALVIRIX;

using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace DatabaseAccess.dbTALVIRIX
{
    public interface IDetectorFormulaConfigRepository : IDbKsp3Repository<DetectorFormulaConfigEntity>
    {
        Task<int> DeleteByDetector(DetectorConfigEntity detector, IDbTransaction tran = null);

        Task<int> MergeSourceAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas, IDbTransaction tran = null);
    }

    public interface IDetectorConfigRepository : IDbKsp3Repository<DetectorConfigEntity>
    {
        Task<int> DeleteDetectorAsync(DetectorConfigEntity detector);

        Task<int> SaveAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas);
    }
}
