using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("DetectorFormulaConfig")]
    public class DetectorFormulaConfigEntity : IBaseEntity
    {
        public string IDDetector { get; set; }
        public decimal FromValue { get; set; }
        public decimal ToValue { get; set; }
        public string FormulaOfValue { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
