using System;
using Dapper.Contrib.Extensions;

namespace DatabaseEntity.dbKSP3
{
    [Table("SettingApp")]
    public class SettingAppEntity : IBaseEntity
    {
        [ExplicitKey]
        public string Key { get; set; }
        public string Value { get; set; }
        public string Metadata { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
