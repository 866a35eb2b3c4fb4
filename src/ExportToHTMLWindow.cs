/*
 * Sets up and runs the export of a game to an HTML page, a text file or an image, with a live
 * preview. The constructor clones the game, wraps the clone in a BcGameExportParams bound to the
 * main panel, and sizes the preview zoom box. Window_Loaded adjusts the controls for the export
 * type and then loads the clone into the GameTable preview. Export builds a BcGameExporter over
 * the same params and zoom box, then keeps queueing NextExportTask on the dispatcher until
 * DoExportWork reports completion; then the output is opened and the dialog closes with a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TWWPFUtilityLib;
using System.Windows.Threading;
using Microsoft.Win32;

namespace lanbevo
{
  public partial class ExportToHTMLWindow : Window
  {
    // ---------------------------------------------
    // DependancyProperties

    static DependencyProperty IsHTMLProperty = DependencyProperty.Register("IsHTML", typeof(bool), typeof(ExportToHTMLWindow),
     new FrameworkPropertyMetadata(true, null));


    // ---------------------------------------------

    public bool IsHTML
    {
      // Backed by IsHTMLProperty, whose default is true; the constructor sets it to true only when
      // the export type is HTML.
      get { return (bool)GetValue(IsHTMLProperty); }
      set { SetValue(IsHTMLProperty, value); }
    }

    // ---------------------------------------------

    private BcGameExportParams gameExportParams;
    /// <summary>
    /// Preview size captured in the constructor and written back to the zoom box whenever an export
    /// ends, whether it succeeds or fails.
    /// </summary>
    private double origW;
    private double origH;
    private BcGameExporter gameExporter;
    /// <summary>
    /// Stays false until LoadGame has run, so zoom-level selection changes before that point do
    /// nothing to the preview.
    /// </summary>
    private bool gameLoaded = false;
    /// <summary>
    /// Used to queue NextExportTask on the window's dispatcher, one export step per queued call.
    /// </summary>
    public delegate void NextExportTaskDelegate();

    /// <summary>
    /// The window's own type, mapped to BcGameExportParams.eExportType in the constructor and used
    /// again by Window_Loaded and SaveDialog.
    /// </summary>
    private eExportType exportType = eExportType.HTML;

    public enum eExportType
    {
      HTML,
      Text,
      Image
    }

    // ---------------------------------------------

    public ExportToHTMLWindow(BcGame g, eExportType _exportType)
    {
      // SPECIAL TRICK: give window the exportType object so dataBindings work, but the assignment of the type is a little later.
      exportType = _exportType;

      // Works on a clone so that changing the active round here never touches the caller's game.
      BcGame game = (BcGame)g.Clone();

      IsHTML = (exportType == eExportType.HTML);

      BcGameExportParams.eExportType pType = BcGameExportParams.eExportType.HTML;

      // HTML and Text exports start from round 1, while Image keeps the clone's current active
      // round.
      switch( exportType)
      {
        case eExportType.HTML:
          game.ActiveRound = 1;
          pType = BcGameExportParams.eExportType.HTML;
          break;
        case eExportType.Text:
          game.ActiveRound = 1;
          pType = BcGameExportParams.eExportType.Text;
          break;
        case eExportType.Image:
          pType = BcGameExportParams.eExportType.Image;
          break;
      }
      gameExportParams = new BcGameExportParams(game, pType);
      InitializeComponent();

      // populate stuff in the window that can be filled in at load time
      BcCommonUtils.LoadEnumIntoList<BcDisplayProfile.eZoomLevel>(this.unit_DisplayLevel);

      // Bindings on the main panel read and write this params object, and the exporter is later
      // built from the same instance.
      stackPanelMain.DataContext = gameExportParams;

      // kludgy, we create ANOTHER BcGameExportParams but don't put it into any controls in the window.  Just to get at the min/max values.
      BcGameExportParams tmpGameExportParams = new BcGameExportParams(game, pType);
      // The width comes from the layout. A throwaway params object is given that width as
      // MapDimWide, and the MapDimLength it reports becomes the height, so the preview follows the
      // map's proportions. For example, a width of 600 gives a height equal to whatever length the
      // params derive for 600.
      origW = zoomBox.Width;
      
      tmpGameExportParams.MapDimWide = (int)origW;
      origH = tmpGameExportParams.MapDimLength;
      zoomBox.Height = origH;
        
      GameTable.MoveAnimationDuration = 0; // turn OFF zoom transition animations
    }

    void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      switch (exportType)
      {
        case eExportType.HTML:
          string defaultCSS = "lanbevo.css";
          // If the user export folder has no .css files, the default name is offered alone.
          List<string> cssFiles = BcPathManager.ListFilesInLocations(BcPathManager.Instance.UserExportDir, false, ".css", true);
          if (cssFiles.Count == 0)
          {
            cssFiles.Add(defaultCSS);
          }
          // The selection is the last entry matching "lanbevo.css" in any letter case, or index 0
          // if none matches; for example, ["a.css","LANBEVO.CSS"] selects index 1.
          int comboIndex = 0;
          int i = 0;
          foreach (string cssFile in cssFiles)
          {
            comboBoxCSS.Items.Add(cssFile);
            if (String.Compare(cssFile, defaultCSS, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
              comboIndex = i;
            }
            i++;
          }
          comboBoxCSS.SelectedIndex = comboIndex;
          break;
        case eExportType.Text:
          this.Title = "Export To Text File";
          LabelFile.Content = "Text File:";
          break;
        case eExportType.Image:
          this.Title = "Export To Image File";
          LabelFile.Content = "Image File:";
          // GroupBoxDocumentImages
          groupboxDocumentImages.Header = "Image";
          // Images turn off extra images and hide the controls that only apply to documents.
          gameExportParams.ExtraImages=false;
          labelExtraImages.Visibility = System.Windows.Visibility.Collapsed;
          checkboxExtraImages.Visibility = System.Windows.Visibility.Collapsed;
          groupBoxReportText.Visibility = System.Windows.Visibility.Collapsed;
          groupBoxArmyList.Visibility = System.Windows.Visibility.Collapsed;
          break;
      }

      // The preview is loaded only after the type-specific setup above.
      LoadGame();
    }

    // ---------------------------------------------

    private void LoadGame()
    {
      // The preview is fixed: no wheel zoom, pointer mouse mode, and fitted to the visible area
      // with its content locked.
      zoomBox.WheelMode = ZoomBoxPanel.eWheelMode.None;

      zoomBox.MouseMode = ZoomBoxPanel.eMouseMode.Pointer;

      zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
      zoomBox.LockContent = true;

      GameTable.ShowMajor = gameExportParams.ExportGridMajor;
      GameTable.ShowMinor = gameExportParams.ExportGridMinor;

      GameTable.LoadGame(gameExportParams.Game);
  
      MapBorder.Visibility = Visibility.Visible;
      GameTable.HideMinor = 6;
      UpdateZoomLevel();

      gameLoaded = true;
    }

    private void UpdateZoomLevel()
    {
      // Copies the zoom level chosen in the params straight onto the table as a fixed zoom.
      GameTable.HardCodedZoomLevel = gameExportParams.ZoomLevel;
    }

    private void buttonFile1_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      string fullPath = gameExportParams.HTMLFilePath;
      // The stored path is only changed when the dialog is confirmed. It is kept relative to the
      // user export folder where RemoveBasePath allows.
      if (this.SaveDialog(ref fullPath))
      {
        gameExportParams.HTMLFilePath = BcCommonUtils.RemoveBasePath(fullPath, BcPathManager.Instance.UserExportDir);
      }
    }

    private bool SaveDialog(ref string path)
    {
      Microsoft.Win32.SaveFileDialog saveDialg = new Microsoft.Win32.SaveFileDialog();
      // With a null path the dialog keeps its default file name.
      if (path != null)
      {
        saveDialg.FileName = path;
      }
      switch (exportType)
      {
        case eExportType.HTML:
          saveDialg.DefaultExt = ".html";
          saveDialg.Filter = "HTML Files (.html,.htm)|*.html;*.htm";
          break;
        case eExportType.Text:
          saveDialg.DefaultExt = ".txt";
          saveDialg.Filter = "Texrt Files (.txt)|*.txt";
          break;
        case eExportType.Image:
          saveDialg.DefaultExt = ".jpg";
          saveDialg.Filter = "JPEG (.jpg)|*.jpg|PNG Portable Network Graphics (.png)|*.png|GIF Compuserve Graphics Interchange (.gif)|*.gif|TIFF Tagged Image File Format (.tiff)|*.tiff";
          break;
      }
      saveDialg.AddExtension = true;
      saveDialg.CheckPathExists = true;
      saveDialg.OverwritePrompt = true;
      saveDialg.ValidateNames = true;
      saveDialg.InitialDirectory = BcPathManager.Instance.UserExportDir;
      // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves path untouched
      // and returns false.
      if( saveDialg.ShowDialog() == true )
      {
        path = saveDialg.FileName;
        return true;
      }
      return false;
    }

    private void buttonExport_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      try
      {
        // A new exporter is made on each click. Both buttons are disabled until the queued steps
        // finish or fail.
        gameExporter = new BcGameExporter(gameExportParams);
        gameExporter.ZoomBox = zoomBox;
        buttonExport.IsEnabled = false;
        buttonCancel.IsEnabled = false;
        gameExporter.Reset();
        // The first step runs at Normal priority.
        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NextExportTaskDelegate(NextExportTask));
      }
      catch (Exception ex)
      {
        buttonExport.IsEnabled = true;
        buttonCancel.IsEnabled = true;
        zoomBox.Width = origW;
        zoomBox.Height = origH;
        zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
        BcMessageBox.ShowError(this, ex.Message.ToString());
      }
    }

    public void NextExportTask()
    {
      try
       {
        // False means more work remains, so the next step is queued at SystemIdle, which lets the
        // window process input and rendering between steps.
        if (!gameExporter.DoExportWork())
        {
          this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new NextExportTaskDelegate(NextExportTask));
        }
        else
        {
          buttonExport.IsEnabled = true;
          buttonCancel.IsEnabled = true;
          zoomBox.Width = origW;
          zoomBox.Height = origH;
          zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
          
          // The shell opens the finished file from FullHTMLFilePath for every export type, and
          // setting DialogResult then closes the window.
          Process.Start(gameExportParams.FullHTMLFilePath);
          DialogResult = true;
        }
      }
       catch (Exception ex)
       {
         // On an error the controls and preview are restored and the message is shown, while the
         // window stays open for another try.
         buttonExport.IsEnabled = true;
         buttonCancel.IsEnabled = true;
         zoomBox.Width = origW;
         zoomBox.Height = origH;
         zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
         BcMessageBox.ShowError(this, ex.Message.ToString());
       }
    }

    private void unit_DisplayLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (gameLoaded)
        {
            UpdateZoomLevel();
        }
    }

    private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Copies the params' grid flags onto the preview table.
      GameTable.ShowMajor = gameExportParams.ExportGridMajor;
      GameTable.ShowMinor = gameExportParams.ExportGridMinor;     
    }

  }
}
