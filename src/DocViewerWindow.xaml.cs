/*
 * Shows text in a modal dialog. ShowReleaseNotes reads the read-me file from the user documents
 * folder, sets Text and TextTitle on a new window, then calls ShowDialog. Window_Loaded copies
 * these into the title and a single-paragraph FlowDocument, so they must be set before the window
 * is shown. Errors from reading the file or showing the window appear in an error message box
 * instead of propagating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using System.Windows.Threading;
using System.IO;



namespace lanbevo
{
/// <summary>
/// Interaction logic for DocViewerWindow.xaml
/// </summary>
public partial class DocViewerWindow : Window
{
  //
  // Show the release notes
  //
  public static void ShowReleaseNotes(Window owner)
  {
    try
    {
      //
      // Read the release notes from the user documents folder
      //
      string path = System.IO.Path.Combine(BcPathManager.Instance.UserDocs, BcPathManager.ReadMeFileName);
      String text = System.IO.File.ReadAllText(path);

      DocViewerWindow ew = new DocViewerWindow();
      ew.Text = text;
      ew.TextTitle = "Battle Chronicler - Release Notes";
      if (owner != null)
      {
        ew.Owner = owner;
      }
      ew.ShowDialog();
    }
    catch (Exception e)
    {
      BcMessageBox.ShowError(owner, e.Message.ToString());
    }
  }

  public string Text;
  public string TextTitle;

  public DocViewerWindow()
  {
    InitializeComponent();
  }

  private void Window_Loaded(object sender, RoutedEventArgs e)
  {
    if (TextTitle != null)
    {
      Title = TextTitle;
    }
    if (Text != null)
    {
      Paragraph p = new Paragraph();
      p.Inlines.Add(Text);
      FlowDocument document = new FlowDocument(p);
      documentViewer.Document = document;
    }
  }
}
}
