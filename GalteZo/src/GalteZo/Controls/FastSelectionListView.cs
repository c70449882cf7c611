using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    public class FastSelectionListView : ListView
    {
        /// <summary>
        /// Makes the protected base method public so a caller can replace the whole selection at
        /// once. Only the items the list shows are passed on, since the base refuses the whole
        /// change for an item it does not show (e.g. one hidden by a quick search).
        /// </summary>
        public new void SetSelectedItems(IEnumerable items)
        {
            var shown = new HashSet<object>(Items.Cast<object>());
            base.SetSelectedItems(items.Cast<object>().Where(shown.Contains).ToList());
        }
    }
}
