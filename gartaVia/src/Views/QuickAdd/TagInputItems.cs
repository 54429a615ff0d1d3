/*
 * Supplies tag suggestions for quick-add input: the first ten cached tags, each wrapped with its
 * display name and raw name. IsTag marks this source as tags.
 */
using System.Collections.ObjectModel;
using System.Linq;
using gartaVia.Cache;
using gartaVia.Models;
using gartaVia.Util;

namespace gartaVia.Views.QuickAdd
{
    public class TagInputItems : BaseInputItems<TagModel>
    {
        public TagInputItems()
        {
            LoadData(true);
        }

        protected override ObservableCollection<InputItemViewModel<TagModel>> InitData()
        {
            // Takes the first ten in the cache's own order; with no cached tags, the collection
            // stays empty.
            var list = CacheManager.GetTags().Take(10).ToList();
            var input = new ObservableCollection<InputItemViewModel<TagModel>>();
            if (list.Any())
            {
                foreach (var tagModel in list)
                {
                    input.Add(new InputItemViewModel<TagModel>(tagModel.GetDisplayName(), tagModel.name, tagModel));
                }
            }

            return input;
        }

        public override bool IsTag()
        {
            return true;
        }
    }
}
