/*
 * Tracks how recently segment entries were used, in a linked list with the most recent at the
 * front and the least recent at the back. The texture manager uses it to choose which resident
 * patch to evict.
 */
namespace LorroZo.ViewModels.Sonar
{
    using System.Collections.Generic;
    using System.Linq;
    using LorroZo.Models.Sonar;

    internal class LRU
    {
        private LinkedList<SonarDBSegmentInfo> _entry_list;

        private LinkedList<SonarDBSegmentInfo> EntryList
        {
            get { return _entry_list ?? (_entry_list = new LinkedList<SonarDBSegmentInfo>()); }
        }

        internal SonarDBSegmentInfo least_recently_used(bool removeFromList)
        {
            // An empty list gives null rather than throwing.
            if (EntryList.Count <= 0)
            {
                return null;
            }

            SonarDBSegmentInfo r = EntryList.Last.Value;
            if (removeFromList)
            {
                EntryList.RemoveLast();
            }

            return r;
        }

        internal void Used(SonarDBSegmentInfo entry)
        {
            // Removing first keeps each entry in the list at most once. Both Contains and Remove
            // walk the list, so this costs time linear in its length.
            if (EntryList.Contains(entry))
            {
                EntryList.Remove(entry);
            }

            EntryList.AddFirst(entry);
        }

        public void Reset()
        {
            EntryList.Clear();
        }
    }
}
