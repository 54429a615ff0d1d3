/*
 * Computes a new sort order for placing a project, group or filter next to an existing one. The
 * public methods load the rows, reduce them to SortIdentity pairs of id and order, and pass them
 * to CalculateInsertOrder. That method sorts the pairs and returns the midpoint between the
 * target's order and its neighbour on the chosen side, or -1 when the target id is absent.
 */
using gartaVia.Dal;
using gartaVia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace gartaVia.Util.Drag
{
    public class DragManager
    {
        private class SortIdentity
        {
            public string Identity;
            public long SortOrder;
        }

        public static async Task<long> CalculateInsertProjectOrGroupSortOrder(bool upDown, string identity)
        {
            // An as-cast turns a result of another type into null, which the checks below treat
            // like an empty list; projects and groups share one ordering.
            var projects = await ProjectDao.GetProjectListWithoutInboxDbAsync() as ICollection<ProjectModel>;
            var groups = await ProjectGroupDao.GetProjectGroupListDbAsync() as IEnumerable<ProjectGroupModel>;

            List<SortIdentity> allSorts = new List<SortIdentity>();
            if (projects != null && projects.Count > 0)
            {
                allSorts.AddRange(projects.Select(project => new SortIdentity() { Identity = project.id, SortOrder = project.sortOrder }));
            }
            if (groups != null && groups.Count() > 0)
            {
                allSorts.AddRange(groups.Select(group => new SortIdentity() { Identity = group.id, SortOrder = group.sortOrder }));
            }
            return CalculateInsertOrder(upDown, identity, allSorts);
        }

        public static async Task<long> CalculateInsertFilterSortOrder(bool upDown, string identity)
        {
            var filters = await FilterDao.GetAllFilters();

            List<SortIdentity> allSorts = new List<SortIdentity>();

            if (filters != null && filters.Count > 0)
            {
                allSorts.AddRange(filters.Select(project => new SortIdentity() { Identity = project.id, SortOrder = project.sortOrder }));
            }

            return CalculateInsertOrder(upDown, identity, allSorts);
        }

        private static long CalculateInsertOrder(bool upDown, string identity, List<SortIdentity> sortIdenties)
        {
            if (sortIdenties.Count > 0)
            {
                // OrderBy is stable, so on equal orders projects stay ahead of groups, and the
                // loop stops at the first matching id.
                var sortedSortIdenties = sortIdenties.OrderBy(o => o.SortOrder).ToList();

                for (int i = 0; i < sortedSortIdenties.Count; i++)
                {
                    if (sortedSortIdenties[i].Identity == identity)
                    {
                        long left = sortedSortIdenties[i].SortOrder;
                        long right;
                        // true takes the next higher order as the neighbour and false the next
                        // lower; at either end of the list an offset of 2^38 from the target's own
                        // order is used.
                        if (upDown)
                        {
                            int rightIndex = i + 1;
                            if (rightIndex < sortedSortIdenties.Count)
                            {
                                right = sortedSortIdenties[rightIndex].SortOrder;
                            }
                            else
                            {
                                right = left + (1L << 38);
                            }
                        }
                        else
                        {
                            int leftIndex = i - 1;
                            if (leftIndex >= 0)
                            {
                                right = sortedSortIdenties[leftIndex].SortOrder;
                            }
                            else
                            {
                                right = left - (1L << 38);
                            }
                        }
                        // Two entries can share an order, which would return the target's own
                        // value; moving right out by 2^38 keeps the result apart from it.
                        if (left == right)
                        {
                            right = left + (upDown ? (1L << 38) : -(1L << 38));
                        }
                        // Example: with orders [100, 300] and the target at 100, upDown true gives
                        // (100+300)/2 = 200; with the target at 300, right is 274877907244 and the
                        // result is 137438953772.
                        return (left + right) / 2;
                    }
                }
            }
            return -1;
        }
    }
}
