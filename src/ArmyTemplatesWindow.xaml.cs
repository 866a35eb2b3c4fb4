/*
 * Lists the army templates held by BcConfig.Instance and lets the user add, edit or delete them.
 * Add and Edit both go through editArmy, which opens an ArmyDefnWindow dialog on the army and,
 * when the dialog returns true, stores it with SaveArmyTemplate. Double-clicking a list entry
 * takes the Edit path. Each action shows any exception in an error box instead of letting it leave
 * the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TWWPFUtilityLib;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for ArmyTemplatesWindow.xaml
    /// </summary>
    public partial class ArmyTemplatesWindow : Window
    {
        public ArmyTemplatesWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound once on load, so the list box shows whatever collection ArmyTemplateNames
            // returns.
            this.listBoxTemplates.ItemsSource = BcConfig.Instance.ArmyTemplateNames;
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the user answers Yes. With no selection, SelectedItem is
            // null, the ToString call below throws, and the catch shows the error.
            MessageBoxResult res = BcMessageBox.Show(this, "Are you sure you want to delete this army template?", "Warning", MessageBoxButton.YesNo);
            if (res != MessageBoxResult.Yes) return;
            try
            {
                BcConfig.Instance.DeleteArmyTemplate(this.listBoxTemplates.SelectedItem.ToString());

            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BcArmy a = new BcArmy(null, 0);
                // Flagged as a template before the dialog opens, so SaveArmyTemplate receives it
                // already marked.
                a.IsTemplate = true;
                editArmy(a);
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Looks up the selected template by its displayed name. A null result is handled
                // inside editArmy.
                BcArmy a = BcConfig.Instance.ArmyTemplate(this.listBoxTemplates.SelectedItem.ToString());
                editArmy(a);
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }
        }

        private void editArmy(BcArmy army)
        {
            // retry decides whether the dialog is shown again after an error. It is cleared for a
            // missing army, so that error appears once, and after a normal finish. It stays true
            // if showing the dialog throws, which reopens it.
            bool retry = true;
            do
            {
                try
                {
                    retry = true;
                    if (army == null)
                    {
                        retry = false;
                        throw new Exception("Cannot find army template");
                    }
                    ArmyDefnWindow dwindow = new ArmyDefnWindow(army);
                    dwindow.Owner = this;
                    bool? ret = dwindow.ShowDialog();
                    if (ret != null && (bool)ret == true)
                    {
                        // Saved only on OK; a throw here keeps retry true and shows the dialog again.
                        BcConfig.Instance.SaveArmyTemplate(army);
                    }
                    retry = false;
                }
                catch (Exception ex)
                {
                    BcMessageBox.ShowError(this, ex.Message.ToString());
                }
            } while (retry);
        }

        private void listBoxTemplates_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            buttonEdit_Click(sender, e);
        }


    }
}
