/*
 * Checks a set of detector formula ranges and throws an Exception with a user-facing message at
 * the first kind of problem found, returning true otherwise. The checks run in order: list
 * present, each FormulaOfValue filled, FromValue not above ToValue, and no two ranges overlapping.
 */
using DatabaseEntity.dbKSP3;
using ClassHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DatabaseAccess.ValidateHelper
{
    public class DetectorFormulaValidateHelper
    {        
        public static bool Validate(List<DetectorFormulaConfigEntity> formulas)
        {
            if (!formulas.HasItem()) throw new Exception("Vui lòng nhập công thức");
            //Check FormulaOfValue null or empty
            var valueNullOrEmpty = formulas.Where(q => string.IsNullOrEmpty(q.FormulaOfValue)).ToList();

            if (valueNullOrEmpty.Any()) throw new Exception(string.Join(",", valueNullOrEmpty.Select(q => $"Vui lòng nhập giá trị cho [{q.FromValue}-{q.ToValue}]. \n")));

            //Check FromValue>ToValue
            var invalidRange = formulas.Where(q => q.FromValue > q.ToValue).ToList();

            if (invalidRange.Any()) throw new Exception(string.Join(",", invalidRange.Select(q => $"[{q.FromValue}-{q.ToValue}] không hợp lệ. \n")));

            var duplicateRange = formulas.Select((q, index) =>
            {
                // Each range is compared only with later ones, so each pair is tested once; e.g.
                // [0-10] then [5-20] flags [0-10] because 5 lies in 0..10, and [5-6] then [0-10]
                // is caught by the third test.
                if (formulas.Skip(index + 1).Any(x => x.FromValue.IsBetween(q.FromValue, q.ToValue) || x.ToValue.IsBetween(q.FromValue, q.ToValue) || q.FromValue.IsBetween(x.FromValue, x.ToValue)))
                    return $"[{q.FromValue}-{q.ToValue}]";
                return null;
            })
            .Where(q => q != null);

            if (duplicateRange.Any()) throw new Exception($"Các khoảng {string.Join(",", duplicateRange)} bị trùng giá trị.");

            return true;
        }

    }
}
