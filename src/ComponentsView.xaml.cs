/*
 * This window lists all components held by the BcComponentManager singleton. It lets the user
 * create, edit, copy, delete and sort them. Window_Loaded loads the manager's components and then
 * fills the list. Each edit action opens a modal ComponentEditView and, on a true result, saves
 * through the manager before updating the list in place. Clicking a column header sets sortedBy
 * and rebuilds the list from the manager in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for ComponentsView.xaml
    /// </summary>
    public partial class ComponentsView : Window
    {
        /// <summary>
        /// Starts at the enum's zero value. LoadComponents reads it each time it rebuilds the list.
        /// </summary>
        private BcComponentManager.eSortedBy sortedBy;

        public ComponentsView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // GridViewColumnHeader derives from ButtonBase, so header clicks bubble up as
            // Button.ClickEvent. Clicks from ordinary buttons reach this handler too and are
            // filtered out there.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ColumnHeaderClickedHandler));
            // The manager must load before LoadComponents asks it for a sorted list.
            BcComponentManager.Instance.LoadComponents();
            LoadComponents();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds the whole list from the manager, which discards the current selection.
        /// </summary>
        private void LoadComponents()
        {
            listView1.Items.Clear();
            List<BcComponent> l = BcComponentManager.Instance.ComponentsSortedBy(sortedBy);
            foreach (BcComponent c in l)
            {
                listView1.Items.Add(c);
            }
        }

        /// <summary>
        /// The new component is appended at the end and is not placed by the current sort order
        /// until the next rebuild.
        /// </summary>
        private void AddComponent(BcComponent component)
        {
            BcComponentManager.Instance.Create(component);
            listView1.Items.Add(component);
        }

        /// <summary>
        /// Inserting at index and then removing index + 1 replaces the old entry in the same slot,
        /// then reselects it. With index -1, meaning nothing was selected, the component is
        /// appended instead.
        /// </summary>
        private void UpdateComponent(BcComponent component, int index)
        {
            BcComponentManager.Instance.Update(component);
            if (index >= 0)
            {
                listView1.Items.Insert(index, component);
                listView1.Items.RemoveAt(index + 1);
                listView1.SelectedIndex = index;
            }
            else
            {
                listView1.Items.Add(component);
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row behaves the same as the Edit button.
            buttonEdit_Click(sender, new RoutedEventArgs());
        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            ComponentEditView cev = new ComponentEditView();
            cev.Owner = this;
            bool? result = cev.ShowDialog();
            // Only a dialog result of true saves the component; false and null both discard the
            // edit.
            if (result.HasValue)
            {
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    AddComponent(cev.Component);
                }
            }
        }

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            // The index is read before the dialog opens so UpdateComponent can replace the entry
            // in the same row.
            int idx = listView1.SelectedIndex;
            BcComponent com = listView1.SelectedItem as BcComponent;
            if (com != null)
            {
                ComponentEditView cev = new ComponentEditView();
                cev.Owner = this;
                cev.Component = com;
                bool? result = cev.ShowDialog();
                if (result.HasValue)
                {
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        UpdateComponent(cev.Component, idx);
                    }
                }
            }
        }

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            BcComponent com = listView1.SelectedItem as BcComponent;
            if (com != null)
            {
                // The copy has its name, file path and revision cleared and is marked dirty. It is
                // then saved through Create, as a new component, only if the dialog returns true.
                BcComponent ncom = new BcComponent(com);
                ncom.Name = null;
                ncom.FilePath = null;
                ncom.IsDirty = true;
                ncom.ClearRevision();

                ComponentEditView cev = new ComponentEditView();
                cev.Owner = this;
                cev.Component = ncom;
                bool? result = cev.ShowDialog();
                if (result.HasValue)
                {
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        AddComponent(cev.Component);
                    }
                }
            }
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            BcComponent com = listView1.SelectedItem as BcComponent;
            if (com != null)
            {
                MessageBoxResult res = BcMessageBox.Show(this, "Deleting the component will delete its files?", "Warning", MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    // The row is removed only when the manager reports success; otherwise the list
                    // is left unchanged and an error is shown.
                    if (BcComponentManager.Instance.Delete(com.CGuid))
                    {
                        // Keeps a nearby row selected after removal. Example: with 3 rows and row
                        // 2 deleted, the count drops to 2 and idx clamps to 1. Deleting the only
                        // row gives -1, and no row is selected.
                        int idx = listView1.SelectedIndex;
                        listView1.Items.Remove(com);
                        if (idx >= listView1.Items.Count)
                        {
                            idx = listView1.Items.Count - 1;
                        }
                        if (idx >= 0)
                        {
                            listView1.SelectedIndex = idx;
                        }
                    }
                    else
                    {
                        BcMessageBox.ShowError(this, "Error deleting component. Check the log file for details.");
                    }
                }
            }
        }

        /// <summary>
        /// The list reloads only when the column changes, so clicking the same header again does
        /// not reverse the order.
        /// </summary>
        private void SortBy(BcComponentManager.eSortedBy v)
        {
            if (v != sortedBy)
            {
                sortedBy = v;
                LoadComponents();
            }
        }

        private void ColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader h = e.OriginalSource as GridViewColumnHeader;
            // The padding header is the filler area to the right of the last column and has no
            // Column to read.
            if (h != null && h.Role != GridViewColumnHeaderRole.Padding)
            {
                // Headers are matched by their exact display text. A header whose text is not
                // listed here is ignored.
                if (h.Column.Header.ToString() == "Name")
                {
                    SortBy(BcComponentManager.eSortedBy.Name);
                }
                else if (h.Column.Header.ToString() == "Theme")
                {
                    SortBy(BcComponentManager.eSortedBy.Theme);
                }
                else if (h.Column.Header.ToString() == "Category")
                {
                    SortBy(BcComponentManager.eSortedBy.Category);
                }
                else if (h.Column.Header.ToString() == "Type")
                {
                    SortBy(BcComponentManager.eSortedBy.Type);
                }
                else if (h.Column.Header.ToString() == "Level")
                {
                    SortBy(BcComponentManager.eSortedBy.Level);
                }
                else if (h.Column.Header.ToString() == "Shape")
                {
                    SortBy(BcComponentManager.eSortedBy.Shape);
                }
                else if (h.Column.Header.ToString() == "Tags")
                {
                    SortBy(BcComponentManager.eSortedBy.Tags);
                }
                else if (h.Column.Header.ToString() == "Width")
                {
                    SortBy(BcComponentManager.eSortedBy.Width);
                }
                else if (h.Column.Header.ToString() == "Length")
                {
                    SortBy(BcComponentManager.eSortedBy.Length);
                }
                else if (h.Column.Header.ToString() == "Fill Type")
                {
                    SortBy(BcComponentManager.eSortedBy.FillType);
                }
                else if (h.Column.Header.ToString() == "Image")
                {
                    SortBy(BcComponentManager.eSortedBy.Image);
                }
                else if (h.Column.Header.ToString() == "File Path")
                {
                    SortBy(BcComponentManager.eSortedBy.FilePath);
                }
            }
        }
    }
}
