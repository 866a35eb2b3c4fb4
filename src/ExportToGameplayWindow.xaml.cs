/*
 * Exports a cloned game for game play. The constructor sets the file paths under the user's
 * game-play folder, Window_Loaded shows the map in the zoom box, and the export button runs
 * BcGameExporter one step at a time through the dispatcher. Once the exporter reports completion,
 * the saved game, a text log and the image are zipped, the three source files are deleted and the
 * zip's path is put on the clipboard. Failures are shown in a message box and reset the zoom box
 * to its original size.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;

using Ionic.Zip;

namespace lanbevo
{
	/// <summary>
	/// Interaction logic for ExportToGamePlayWindow.xaml
	/// </summary>
	public partial class ExportToGamePlayWindow : Window
	{
		public delegate void NextExportTaskDelegate();
		private BcGameExportParams gameExportParams;
		private double origW;
		private double origH;
		private BcGameExporter gameExporter;
		private bool gameLoaded;
		private string gameFilePath;
		private string textFilePath;
		private string imageFilePath;
		private string zipFilePath;

		public ExportToGamePlayWindow(BcGame g)
		{
			// The window works on the object returned by Clone, not on g.
			BcGame game = (BcGame)(g.Clone());
			BcGameExportParams.eExportType exportType = BcGameExportParams.eExportType.Image;

			gameExportParams = new BcGameExportParams(game, exportType);

			InitializeComponent();

			// attach sub-panel
			stackPanelMain.DataContext = gameExportParams;

			// a dummy to select the defaults
			BcGameExportParams dummy = new BcGameExportParams(game, exportType);

			// Load all parameters from an instance of the export
			origW = zoomBox.Width;
			// The panel width goes into a throwaway params object, and its MapDimLength is read
			// back as the height; origW and origH are put back on the zoom box when the export
			// completes or fails.
			dummy.MapDimWide = (int)origW;
			origH = dummy.MapDimLength;

			zoomBox.Height = origH;
			GameTable.MoveAnimationDuration = 0;

			try
			{
				// If there is an error here, then we probably could not create the directory
				// Rest of the code will throw errors as well
				string expName = game.getExportBaseName();

				gameExportParams.ExportTextLog = true;
				// The image path is set on the params handed to BcGameExporter and kept in
				// imageFilePath for zipping and deleting.
				gameExportParams.FullHTMLFilePath = System.IO.Path.Combine(BcPathManager.Instance.UserGamePlay, "map.jpg");
				imageFilePath = gameExportParams.FullHTMLFilePath;

				gameFilePath = System.IO.Path.Combine(BcPathManager.Instance.UserGamePlay, "save.xml");
				textFilePath = System.IO.Path.Combine(BcPathManager.Instance.UserGamePlay, "log.txt");
				zipFilePath = System.IO.Path.Combine(BcPathManager.Instance.UserGamePlay, expName + ".zip");
			}
			catch (Exception ex)
			{
				// A failure here is only logged, and the window still opens.
				BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating sub-dir");
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			gameExportParams.ExtraImages = false;
			LoadGame();
		}


		private void LoadGame()
		{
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
			GameTable.HardCodedZoomLevel = gameExportParams.ZoomLevel;
		}

		private void unit_DisplayLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire before LoadGame has run, so the zoom level reaches the
			// table only once gameLoaded is set.
			if (gameLoaded)
			{
				UpdateZoomLevel();
			}
		}

		private void buttonExport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				gameExporter = new BcGameExporter(gameExportParams);
				gameExporter.ZoomBox = zoomBox;

				buttonExport.IsEnabled = false;
				buttonCancel.IsEnabled = false;

				gameExporter.Reset();
				// The work is queued instead of run here, so the click handler returns and the
				// window can redraw between export steps.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NextExportTaskDelegate)NextExportTask);
			}
			catch (Exception except)
			{
				buttonCancel.IsEnabled = true;
				zoomBox.Width = origW;
				zoomBox.Height = origH;
				zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
				BcMessageBox.ShowError(this, except.Message.ToString());
			}
		}

		public void NextExportTask()
		{
			try
			{
				if (gameExporter.DoExportWork() == false)
				{
					// A false result from DoExportWork means steps remain; each one is queued at
					// SystemIdle so rendering and input are handled in between.
					this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (NextExportTaskDelegate)NextExportTask);
				}
				else
				{
					buttonExport.IsEnabled = true;
					buttonCancel.IsEnabled = true;
					zoomBox.Width = origW;
					zoomBox.Height = origH;
					zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;

					// ExportGame shows and swallows its own errors, so DialogResult is set to true
					// after it even when it failed.
					ExportGame();

					DialogResult = true;
				}
			}
			catch (Exception except)
			{
				// After a failure only Cancel is re-enabled, and Export stays disabled.
				buttonCancel.IsEnabled = true;
				zoomBox.Width = origW;
				zoomBox.Height = origH;
				zoomBox.ZoomMode = ZoomBoxPanel.eZoomMode.FitVisible;
				BcMessageBox.ShowError(this, except.Message.ToString());
			}
		}

		private void ExportGame()
		{
			try
			{
				gameExportParams.Game.SaveToFile(gameFilePath);

				ExportTextLog();

				try
				{
					// Each file goes to the archive root. A zip failure is logged and rethrown to
					// the outer catch, which shows the message and skips the deletes and the
					// clipboard.
					using (ZipFile zip = new ZipFile())
					{
						// add this map file into the archive 
						ZipEntry e = zip.AddFile(gameFilePath, "");
						e.Comment = "Game file.";

						// Log file
						e = zip.AddFile(textFilePath, "");
						e.Comment = "Text log file.";

						// might be an image, add this too
						e = zip.AddFile(imageFilePath, "");
						e.Comment = "Image file.";
						e.CompressionMethod = CompressionMethod.None;

						zip.Comment = String.Format("This zip archive was created by Battle Chronicler");

						// Finally, write the zip archive to a filesystem file.
						zip.Save(zipFilePath);
					}
				}
				catch (System.Exception ex1)
				{
					BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex1, "Error occured creating zip file");
					throw new Exception("Error occured creating zip file");
				}

				// This runs only after the zip was saved, so the source files are removed only
				// once they are in the archive.
				System.IO.File.Delete(gameFilePath);
				System.IO.File.Delete(textFilePath);
				System.IO.File.Delete(imageFilePath);

				System.Windows.Clipboard.SetData(DataFormats.Text, zipFilePath);
				BcMessageBox.Show(this, String.Format("The Game Play file is complete and ready to be posted.\nUse Ctrl-V to paste the file's location into the upload form.\n\n{0}", zipFilePath));
			}
			catch (Exception e)
			{
				BcMessageBox.ShowError(this, e.Message.ToString());
			}
		}

		private void ExportTextLog()
		{
			try
			{
				// Write the text file.
				System.IO.FileInfo fi = new System.IO.FileInfo(textFilePath);
				// FileMode.Create overwrites any earlier log; any failure is logged and rethrown
				// as a plain Exception, which ExportGame's catch shows.
				System.IO.FileStream fs = fi.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
				UTF8Encoding encoding = new UTF8Encoding(true);
				Byte[] info = encoding.GetBytes(ExportText().ToString());
				fs.Write(info, 0, info.Length);
				fs.Close();
			}
			catch (Exception ex)
			{
				BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating text file");
				throw new Exception("Error occured creating text file");
			}
		}

		private string ExportText()
		{
			StringBuilder sb = new StringBuilder();
			if (gameExportParams.Game.ActiveState.HasText)
			{
				AddTextReportElements_Text(ref sb, gameExportParams.Game.ActiveState.TextReport);
				AddTextReportElements_Text(ref sb, gameExportParams.Game.ActiveState.TextLog);
			}
			return sb.ToString();
		}

		/// <summary>
		/// A non-empty section that follows earlier text is preceded by a blank line, a dashed rule
		/// and another blank line. With report "A" and log "B" the result reads A, blank, dashes,
		/// blank, B; null or empty text adds nothing, so a lone log has no rule.
		/// </summary>
		private void AddTextReportElements_Text(ref StringBuilder sb, string text)
		{
			if (text == null || text.Length == 0)
			{
				return;
			}

			if (sb.Length > 0)
			{
				sb.AppendLine();
				sb.AppendLine("----------------------------------------------");
				sb.AppendLine();
			}

			sb.AppendLine(text);
		}
	}
}
