/*
 * Keeps a detector's formula rows in DetectorFormulaConfig. MergeSourceAsync replaces them
 * wholesale: it deletes every formula of the detector, stamps the new ones and inserts the list,
 * all on the caller's transaction when one is given.
 */
using System.Data;
using DatabaseEntity.dbKSP3;
using System.Threading.Tasks;
using System.Collections.Generic;
using Dapper;
using System;

namespace DatabaseAccess.dbKSP3
{
    public interface IDetectorFormulaConfigRepository : IDbKsp3Repository<DetectorFormulaConfigEntity>
    {
        Task<int> DeleteByDetector(DetectorConfigEntity detector, IDbTransaction tran = null);

        Task<int> MergeSourceAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas, IDbTransaction tran = null);
    }

    public class DetectorFormulaConfigRepository : DbKsp3Repository<DetectorFormulaConfigEntity>, IDetectorFormulaConfigRepository
    {
        public async Task<int> MergeSourceAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas, IDbTransaction tran = null)
        {
            // An empty list therefore leaves the detector with no formulas.
            await DeleteByDetector(detector, tran);
            formulas.ForEach(q =>
            {
                q.UpdateTime = DateTime.Now;
                q.IDDetector = detector.ID;
            });
            var rows = await this.InsertListAsync(formulas, tran);

            return rows;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteAsync for the delete by IDDetector.
        /// </summary>
        public async Task<int> DeleteByDetector(DetectorConfigEntity detector, IDbTransaction tran = null)
        {
            string deleteOld = "  DELETE dbo.DetectorFormulaConfig WHERE IDDetector = @IDDetector; ";
            var rows = await this.ExecuteAsync(deleteOld, new { IDDetector = detector.ID }, tran);
            return rows;
        }
    }
}
