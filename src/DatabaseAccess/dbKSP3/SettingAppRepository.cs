/*
 * Upserts application settings into SettingApp by Key. Merge turns the entries into a
 * parameterised VALUES table inside a CTE and runs one MERGE that updates Value, Metadata and
 * UpdateTime for existing keys and inserts the rest.
 */
using ClassHelper;
using Dapper;
using DatabaseEntity.dbKSP3;
using System.Linq;
using System.Threading.Tasks;

namespace DatabaseAccess.dbKSP3
{
    public interface ISettingAppRepository : IDbKsp3Repository<SettingAppEntity>
    {
        Task<int> Merge(params SettingAppEntity[] settingApps);
    }

    public class SettingAppRepository : DbKsp3Repository<SettingAppEntity>, ISettingAppRepository
    {
        public async Task<int> Merge(params SettingAppEntity[] settingApps)
        {
            // No entries returns 0 without a database call.
            if (!CheckingObjectHelper.HasItem(settingApps)) return 0;

            var parameters = new DynamicParameters();
            // Each entry becomes (@Key{i}, @Value{i}, @Metadata{i}); values are passed as
            // interpolated strings, so a null Value or Metadata is stored as an empty string, not
            // NULL.
            var values = settingApps.Select((q, i) =>
            {
                parameters.Add($"Key{i}", $"{q.Key}");
                parameters.Add($"Value{i}", $"{q.Value}");
                parameters.Add($"Metadata{i}", $"{q.Metadata}");
                return $@" (@Key{i}, @Value{i}, @Metadata{i}) ";
            }).ToList();
            var stringValue = string.Join(", ", values);

            var query = $@"
with cte
as (select *
    from
    (
        VALUES {stringValue}
    ) tmp ([Key], [Value], [Metadata])
   )
merge [dbo].[SettingApp] T
using cte S
on T.[Key] = S.[Key]
when MATCHED then
    update set T.Value = S.Value,
               T.[Metadata] = S.[Metadata],
               T.UpdateTime = GETDATE()
when not matched by TARGET then
    insert
    (
        [Key],
        [Value],
        [Metadata],
        UpdateTime
    )
    values
    (s.[Key], S.Value, S.Metadata, GETDATE());

";

            return await ExecuteAsync(query, parameters);
        }
    }
}
