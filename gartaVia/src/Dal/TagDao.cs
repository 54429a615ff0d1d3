using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    /// <summary>
    /// Tags, one row per name.
    /// </summary>
    public class TagDao : BaseDao<TagModel>
    {
        public static async Task<List<TagModel>> GetAllTags()
        {
            return await App.Connection.Table<TagModel>().OrderBy(t => t.name).ToListAsync();
        }

        /// <summary>
        /// Stores the tag over the row of <paramref name="oldName"/>, or of its own name when that is
        /// null. With <paramref name="collapsedOnly"/> only the collapsed flag is written.
        /// </summary>
        public static async Task<int> UpdateTag(TagModel tag, string oldName, bool collapsedOnly = false)
        {
            var name = oldName ?? tag.name;
            if (collapsedOnly)
            {
                return await App.Connection.ExecuteAsync("update TagModel set collapsed = ? where name = ?", tag.collapsed, name);
            }
            var stored = await App.Connection.Table<TagModel>().Where(t => t.name == name).FirstOrDefaultAsync();
            if (stored != null)
            {
                tag._Id = stored._Id;
            }
            return await UpdateOrInsertModelListDbAsync(tag);
        }

        /// <summary>
        /// Adds a tag for each name not stored yet, whatever its case (as a tag's list matches it).
        /// </summary>
        public static async Task<int> BatchAddTags(List<string> names)
        {
            var stored = new HashSet<string>((await GetAllTags()).Select(t => t.name), StringComparer.OrdinalIgnoreCase);
            var added = names.Where(n => !string.IsNullOrEmpty(n) && stored.Add(n))
                .Select(n => new TagModel { name = n }).ToList();
            return await App.Connection.InsertAllAsync(added);
        }
    }
}
