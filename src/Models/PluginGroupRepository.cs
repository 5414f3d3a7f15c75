/*
 * Builds the list of groups a plugin can choose from: the default group first, then groups
 * numbered 1 to the given count. The list is fixed once constructed and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraleLin.Models
{
    /// <summary>
    /// Repository of defined plugin groups
    /// </summary>
    internal class PluginGroupRepository
    {
        /// <summary>
        /// Number of default groups
        /// </summary>
        public const int DefaultGroupCount = 3;

        /// <summary>
        /// List of available groups
        /// </summary>
        private readonly List<PluginGroup> _groups;

        /// <summary>
        /// Returns read only collection of defined groups
        /// </summary>
        public IReadOnlyCollection<PluginGroup> Groups { get => _groups; }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="groupsCount">Number of plugin groups to be defined</param>
        public PluginGroupRepository(int groupsCount = DefaultGroupCount)
        {
            // At least one numbered group is required; zero or a negative count throws.
            if (groupsCount <= 0)
            {
                throw new ArgumentOutOfRangeException("groupsCount");
            }

            // For the default count of 3, Range gives 1, 2 and 3, and inserting the default group
            // at index 0 gives the groups 0, 1, 2, 3, four entries in all.
            _groups = Enumerable.Range(1, groupsCount).Select(n => new PluginGroup(n)).ToList();
            _groups.Insert(0, PluginGroup.DefaultGroup);
        }
    }
}
