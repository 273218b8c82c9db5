namespace Ixmezo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.Phone.Globalization;

    /// <summary>
    /// Indexed char-based group helper
    /// </summary>
    public class AlphaKeyGroup<T> : List<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaKeyGroup{T}"/> class.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        public AlphaKeyGroup(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Gets Key.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Creates indexed groupings of items based on their Key property
        /// </summary>
        /// <param name="items">
        /// The IEnumerable of items.
        /// </param>
        /// <param name="ci">
        /// The CultureInfo instance.
        /// </param>
        /// <param name="getKey">
        /// Selects the field by which to reference
        /// </param>
        /// <param name="sort">
        /// If true, sorts the references.
        /// </param>
        /// <returns>
        /// A List of Group of T.
        /// </returns>
        public static List<AlphaKeyGroup<T>> CreateGroups(
            IEnumerable<T> items, 
            CultureInfo ci,
            GetKeyDelegate getKey, 
            bool sort)
        {
            var slg = new SortedLocaleGrouping(ci);
            // One group is created per locale display name, in locale order; groups stay in the
            // list even when empty.
            List<AlphaKeyGroup<T>> groups = CreateGroups(slg);

            foreach (T item in items)
            {
                // When the locale grouping supports phonetics, no index is looked up and every
                // item goes to group 0.
                int index = 0;
                if (!slg.SupportsPhonetics)
                {
                    index = slg.GetGroupIndex(getKey(item));
                }

                // Items whose index falls outside the group list are dropped without error.
                if (index >= 0 && index < groups.Count)
                {
                    groups[index].Add(item);
                }
            }

            if (sort)
            {
                foreach (AlphaKeyGroup<T> group in groups)
                {
                    // Each group is sorted by its key using the culture's comparison rules.
                    group.Sort((c0, c1) => { return ci.CompareInfo.Compare(getKey(c0), getKey(c1)); });
                }
            }

            return groups;
        }

        // Return a list of Groups to start with.
        private static List<AlphaKeyGroup<T>> CreateGroups(SortedLocaleGrouping slg)
        {
            List<AlphaKeyGroup<T>> interimGroups = new List<AlphaKeyGroup<T>>();

            foreach (string group in slg.GroupDisplayNames)
            {
                interimGroups.Add(new AlphaKeyGroup<T>(group));
            }

            return interimGroups;
        }

        public delegate string GetKeyDelegate(T item);
    }
}
