using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Collections.ObjectModel;


namespace lanbevo
{
/// <summary>
/// Interaction logic for EditStringListWindow.xaml
/// </summary>
public partial class EditStringListWindow : Window
{

  enum eEditOp
  {
    None,
    Add,
    Edit
  };

  private eEditOp editOp;
  public ObservableCollection<String> Items;

  //
  // Edit a list of strings
  // On success, the collection is updated and the configuration saved
  //
  public static void Edit(Window owner, ObservableCollection<String> items)
  {
    try
    {
      EditStringListWindow esw = new EditStringListWindow(items);
      esw.Owner = owner;
      bool? dres = esw.ShowDialog();
      if (dres != null)
      {
        if (dres.GetValueOrDefault() && dres.HasValue)
        {
          // Update the items with the new ones
          items.Clear();
          foreach (string str in esw.Items)
          {
            items.Add(str);
          }
          BcConfig.Instance.SaveDefault();
        }
      }

      // User clicked Cancel or close [X]
      return;
    }
    catch (Exception e)
    {
      BcMessageBox.ShowError(null, e.Message.ToString());
    }
  }


  /// <summary>
  /// Copied so that edits in the dialog do not reach the caller's collection until OK.
  /// </summary>
  public EditStringListWindow(ObservableCollection<String> items)
  {
    this.Items = new ObservableCollection<string>();
    foreach (string str in items)
    {
      this.Items.Add(str);
    }

    InitializeComponent();
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    listBoxItems.ItemsSource = Items;

    ShowEditBox(eEditOp.None);
  }

  private void buttonOK_Click(object sender, RoutedEventArgs e)
  {
    this.DialogResult = true;
  }

  private void buttonAdd_Click(object sender, RoutedEventArgs e)
  {
    ShowEditBox(eEditOp.Add);
  }

  private void buttonDelete_Click(object sender, RoutedEventArgs e)
  {
    // Removes by value. With duplicate entries the first equal string is removed, whichever copy
    // is selected. With no selection nothing happens.
    Items.Remove((String)listBoxItems.SelectedItem);
  }

  private void buttonEdit_Click(object sender, RoutedEventArgs e)
  {
    if (listBoxItems.SelectedItem != null)
    {
      ShowEditBox(eEditOp.Edit);
    }
  }

  private void listBoxItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    //
    // Use perform edit handler
    //
    buttonEdit_Click(sender, e);
  }

  private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
  {
    int indexNew = ChangeOrder(listBoxItems.SelectedIndex, -1);
    if (indexNew > -1)
    {
      listBoxItems.SelectedIndex = indexNew;
    }
  }

  private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
  {
    int indexNew = ChangeOrder(listBoxItems.SelectedIndex, 1);
    if (indexNew > -1)
    {
      listBoxItems.SelectedIndex = indexNew;
    }
  }

  /// <summary>
  /// Returns the new index, or -1 when no move is possible: no selection, first item up, last item
  /// down, or direction 0. For example, with 4 items, index 1 up gives 0 and index 3 down gives -1.
  /// Removing before inserting is correct because indexNew is adjacent to index.
  /// </summary>
  public int ChangeOrder(int index, int direction)
  {
    int indexNew = -1;

    //
    // Calculate potential new index
    //
    if (direction < 0)
    {
      if (index > 0 && index < Items.Count)
      {
        indexNew = index - 1;
      }
    }
    else if (direction > 0)
    {
      if (index >= 0 && index < Items.Count - 1)
      {
        indexNew = index + 1;
      }
    }

    if (indexNew != -1)
    {
      //
      // Move the item
      //
      String item = Items[index];
      Items.RemoveAt(index);
      Items.Insert(indexNew, item);
    }

    return indexNew;
  }

  /// <summary>
  /// While editing, the list is disabled so the selection cannot change under the edit. Enter and
  /// Escape move to the edit box's buttons and return to the dialog's buttons afterwards.
  /// </summary>
  void ShowEditBox(eEditOp op)
  {
    editOp = op;
    this.groupBoxEditItem.Visibility = editOp == eEditOp.None ? Visibility.Collapsed : Visibility.Visible;
    //
    // Where there is no Edit Box, the List goes to the end
    //
    this.listBoxItems.SetValue(Grid.RowSpanProperty, (op == eEditOp.None) ? 2 : 1);
    this.listBoxItems.IsEnabled = (editOp == eEditOp.None);

    //
    // When there is no Edit Box, the list button in the button group responds to the enter key
    //
    // When Editing an Item, the OK button in selection responds to the Enter key
    //
    if (op == eEditOp.None)
    {
      buttonEditOK.IsDefault = false;
      buttonOK.IsDefault = true;
      buttonEditCancel.IsCancel = false;
      buttonCancel.IsCancel = true;
    }
    else
    {
      buttonOK.IsDefault = false;
      buttonEditOK.IsDefault = true;
      buttonCancel.IsCancel = false;
      buttonEditCancel.IsCancel = true;
    }

    switch (editOp)
    {

      default:

        break;

      case eEditOp.None:
        {

          // Ensure a valid indes if in the list

          if (editedIndex >= this.listBoxItems.Items.Count)
          {
            editedIndex = -1;
          }
          this.listBoxItems.SelectedIndex = editedIndex;
        }
        break;
      case eEditOp.Add:
        {
          //
          // New item is added at the end of the list
          // 
          editedIndex = listBoxItems.SelectedIndex;
          groupBoxEditItem.Header = "Add Item";
          textBoxEditItem.Text = "";
          textBoxEditItem.Focus();
          listBoxItems.SelectedIndex = -1;
        }

        break;
      case eEditOp.Edit:
        {
          //
          // Edit current
          //
          editedIndex = listBoxItems.SelectedIndex;
          groupBoxEditItem.Header = "Edit Item";
          // Requires a selection, which buttonEdit_Click checks before getting here.
          textBoxEditItem.Text = listBoxItems.SelectedValue.ToString();
          textBoxEditItem.Focus();
          listBoxItems.SelectedIndex = -1;
        }
        break;
    }
  }

  void Button_Click_Edit_OK(object sender, RoutedEventArgs e)
  {
    //
    // Add - add item at the end of the list
    // Edit - replace the edited item
    //
    String str = textBoxEditItem.Text.Trim();
    if (str == null || str.Length == 0)
    {
      BcMessageBox.ShowWarning(this, "A non blank string must be supplied");
      return;
    }

    switch (editOp)
    {
      case eEditOp.Add:
        Items.Add(str);
        // Selects the new last item once the edit box closes.
        editedIndex = Items.Count - 1;
        break;

      case eEditOp.Edit:
        {
          if (editedIndex >= 0 && editedIndex < Items.Count)
          {
            Items[editedIndex] = str;
          }
        }
        break;
    }
    ShowEditBox(eEditOp.None);
  }

  void Button_Click_Edit_Cancel(object sender, RoutedEventArgs e)
  {
    ShowEditBox(eEditOp.None);
  }

  private int editedIndex = -1;

}
}
