using System.Collections;
using System.Windows.Controls;

namespace GalteZo.Controls
{
    public class FastSelectionListView : ListView
    {
        /// <summary>
        /// Makes the protected base method public so a caller can replace the whole selection at
        /// once. Its result is discarded.
        /// </summary>
        public new void SetSelectedItems(IEnumerable items)
        {
            base.SetSelectedItems(items);
        }
    }
}
