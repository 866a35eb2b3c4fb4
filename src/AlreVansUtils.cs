/*
 * Clears every selection in a WPF TreeView. It walks the item containers recursively, setting
 * IsSelected to false on each TreeViewItem. Each item's children are cleared before the item
 * itself.
 */
using System.Windows.Controls;

namespace lanbevo
{
    class AlreVansUtils
    {
        public static void ClearTreeViewSelection(TreeView tv)
        {
            if (tv != null)
            {
                ClearTreeViewItemsControlSelection(tv.Items, tv.ItemContainerGenerator);
            }
        }

        private static void ClearTreeViewItemsControlSelection(ItemCollection ic, ItemContainerGenerator icg)
        {
            if (ic != null && icg != null)
            {
                for (int i = 0; i < ic.Count; i++)
                {
                    // ContainerFromIndex returns null for items whose containers have not been
                    // generated, such as children of never-expanded nodes. Those items and their
                    // whole subtrees are skipped.
                    TreeViewItem tvi = icg.ContainerFromIndex(i) as TreeViewItem;
                    if (tvi != null)
                    {
                        ClearTreeViewItemsControlSelection(tvi.Items, tvi.ItemContainerGenerator);
                        tvi.IsSelected = false;
                    }
                }
            }
        }

    }
}
