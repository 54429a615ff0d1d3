using System.Collections.Generic;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// The sections of a list that the user has closed; a section without a row is open.
    /// </summary>
    public class SectionStatusDao : BaseDao<SectionStatusModel>
    {
        public static async Task<List<string>> GetClosedSections(string projectIdentity)
        {
            var rows = await App.Connection.Table<SectionStatusModel>().Where(s => s.Identity == projectIdentity).ToListAsync();
            return rows.ConvertAll(s => s.SectionName);
        }

        public static async Task OpenProjectSection(string projectIdentity, string sectionName)
        {
            await App.Connection.ExecuteAsync("delete from SectionStatusModel where Identity = ? and SectionName = ?",
                projectIdentity, sectionName);
        }

        public static async Task CloseProjectSection(string projectIdentity, string sectionName)
        {
            await OpenProjectSection(projectIdentity, sectionName);
            await App.Connection.InsertAsync(new SectionStatusModel { Identity = projectIdentity, SectionName = sectionName });
        }
    }
}
