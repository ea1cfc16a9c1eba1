/*
 * Saves and deletes a detector together with its formula rows, each inside one transaction.
 * SaveAsync checks its input, upserts the detector and passes the same transaction to
 * DetectorFormulaConfigRepository, which replaces the formulas. DeleteDetectorAsync removes the
 * formulas first and then the detector, again on one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseEntity.dbKSP3;
using DatabaseAccess.ValidateHelper;

namespace DatabaseAccess.dbKSP3
{
    public interface IDetectorConfigRepository : IDbKsp3Repository<DetectorConfigEntity>
    {
        Task<int> DeleteDetectorAsync(DetectorConfigEntity detector);

        Task<int> SaveAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas);
    }

    public class DetectorConfigRepository : DbKsp3Repository<DetectorConfigEntity>, IDetectorConfigRepository
    {
        public async Task<int> SaveAsync(DetectorConfigEntity detector, List<DetectorFormulaConfigEntity> formulas)
        {
            if (string.IsNullOrWhiteSpace(detector?.ID))
                throw new Exception("Vui lòng nhập Tên công thức");

            // Formulas are sorted by FromValue and tied to the detector before validation, so the
            // validator sees them in order; a null list throws here, before any connection opens.
            formulas = formulas.OrderBy(q => q.FromValue).ToList();
            formulas.ForEach(q => q.IDDetector = detector.ID);

            DetectorFormulaValidateHelper.Validate(formulas);

            using (var conn = CreateConnection())
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    // The existing row, read inside the transaction, decides insert or update and
                    // supplies the CreateTime and State to keep; a new detector gets the current
                    // time and State 1.
                    var old = await this.GetAsync(detector.ID, tran);
                    detector.UpdateTime = DateTime.Now;
                    detector.CreateTime = old?.CreateTime ?? DateTime.Now;
                    detector.State = old?.State ?? 1;

                    if (old == null)
                        await this.InsertAsync(detector, tran);
                    else
                        await this.UpdateAsync(detector, tran);

                    // If anything throws before Commit, the transaction is disposed uncommitted.
                    // The result is the formula count MergeSourceAsync returns, not a detector row
                    // count.
                    var rows = await new DetectorFormulaConfigRepository().MergeSourceAsync(detector, formulas, tran);
                    tran.Commit();

                    return rows;
                }
            }
        }

        public async Task<int> DeleteDetectorAsync(DetectorConfigEntity detector)
        {
            using (var tran = UsingTransaction())
            {
                // The result is the number of formula rows deleted; the detector's own delete
                // result is not returned.
                var rows = await new DetectorFormulaConfigRepository().DeleteByDetector(detector, tran);
                await this.DeleteAsync(detector, tran);
                tran.Commit();

                return rows;
            }
        }
    }
}
