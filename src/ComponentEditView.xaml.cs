/*
 * Edits a BcComponent in a WPF dialog by working on a second instance built from it. Setting
 * Component keeps the caller's object and builds workingComponent, which the controls bind to.
 * Window_Loaded fills the combo boxes, binds the grid and hooks PropertyChanged so that every
 * change rebuilds the preview. OK validates and saves the working copy, then copies it into the
 * caller's object. Other buttons pick colours, fonts, image or XAML files and IP rights, or export
 * the preview as a thumbnail image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;
using lanbevo.Properties;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for ComponentEditView.xaml
    /// </summary>
    public partial class ComponentEditView : Window
    {
        /// <summary>
        /// Length of the longer side given to borderPreview during thumbnail export; the shorter
        /// side is scaled to keep the preview's aspect ratio.
        /// </summary>
        private const int THUMBBITMAPSIZE = 150;

        private BcComponent component;
        public BcComponent Component
        {
            get
            {
                return component;
            }

            set
            {
                component = value;
                // Each assignment replaces workingComponent, so assigning after Window_Loaded
                // would leave the DataContext and the PropertyChanged handler on the previous
                // copy.
                workingComponent = new BcComponent(component);
            }
        }
        /// <summary>
        /// All edits go to this copy; the caller's component changes only when buttonOK_Click
        /// succeeds.
        /// </summary>
        private BcComponent workingComponent;
        /// <summary>
        /// Rebuilt on every UpdatePreview call, together with visualComponent.
        /// </summary>
        private BcComponentState componentState;
        private VisualComponent visualComponent;
        /// <summary>
        /// Folder that buttonFile1_Click passes to the file dialog and to RemoveBasePath.
        /// </summary>
        private String componentPath;
        /// <summary>
        /// False by default, so the preview is not built until Window_Loaded has finished setting
        /// up, and during OK processing.
        /// </summary>
        private bool enableUpdatePreview;

        public ComponentEditView()
        {
            InitializeComponent();
            component = null;
            workingComponent = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If the caller did not assign Component before showing the window, an empty one is
            // created; the setter also creates workingComponent, which the rest of this method
            // needs.
            if (Component == null)
            {
                Component = new BcComponent();
            }

            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxTableHeightUnits);
            BcCommonUtils.LoadEnumIntoList<BcPosition.eLevel>(comboBoxLevel);
            BcCommonUtils.LoadEnumIntoList<BcComponent.eFillType>(comboFillType);
            BcCommonUtils.LoadEnumIntoList<BcComponent.eType>(comboBoxType);
            BcCommonUtils.LoadEnumIntoList<BcComponent.eShape>(comboBoxShape);
            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxOffsetUnits);
            BcCommonUtils.LoadEnumIntoList<BcComponent.eImageFillOption>(comboBoxImageFillOption);
            BcCommonUtils.LoadEnumIntoList<BcComponent.eImageFillOption>(comboBoxVectorFillOption);
            // index stays -1 when no theme matches the component's theme ignoring case, which
            // leaves the combo box with no selection; if several match, the last one wins.
            int index = -1;
            int i = 0;
            foreach (string theme in BcComponentManager.Instance.Themes)
            {
                comboBoxTheme.Items.Add(theme);
                if (String.Compare(theme, workingComponent.Theme, true, CultureInfo.InvariantCulture) == 0)
                {
                    index = i;
                }
                i++;
            }
            comboBoxTheme.SelectedIndex = index;

            index = -1;
            i = 0;
            // Same matching as for themes, against the standard category list.
            foreach (string category in BcComponentManager.Instance.StandardCategories)
            {
                comboBoxCategory.Items.Add(category);
                if (String.Compare(category, workingComponent.Category, true, CultureInfo.InvariantCulture) == 0)
                {
                    index = i;
                }
                i++;
            }
            comboBoxCategory.SelectedIndex = index;

            // Bound only after the combo boxes are filled.
            OuterGrid.DataContext = workingComponent;

            // The colour swatches are not bound, so they are set here and again in the colour
            // button handlers; colorRect2 and colorRect3 both show FillColor.
            colorRect1.Fill = new SolidColorBrush(workingComponent.BorderColor);
            colorRect2.Fill = new SolidColorBrush(workingComponent.FillColor);
            colorRect3.Fill = new SolidColorBrush(workingComponent.FillColor);

            // Attach an event for updating the display when a property is changed
            workingComponent.PropertyChanged += componentPropertyChangedEventHandler;
            // Enabled only after all setup is done, then one explicit call builds the first
            // preview, since no property change may have happened yet.
            enableUpdatePreview = true;
            UpdatePreview();
        }

        private void buttonColor1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color color = workingComponent.BorderColor;
            // The colour is written back only when the dialog returns true; on cancel the
            // component keeps its old colour.
            if (BcCommonUtils.ChooseColorDialog(ref color))
            {
                workingComponent.BorderColor = color;
                colorRect1.Fill = new SolidColorBrush(workingComponent.BorderColor);
            }
        }

        private void buttonColor2_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color color = workingComponent.FillColor;
            if (BcCommonUtils.ChooseColorDialog(ref color))
            {
                workingComponent.FillColor = color;
                colorRect2.Fill = new SolidColorBrush(workingComponent.FillColor);
                colorRect3.Fill = new SolidColorBrush(workingComponent.FillColor);
            }
        }

        /// <summary>
        /// Save changes and close window
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Preview rebuilds are paused while validation, Save and CopyFrom run. The flag is
                // restored only on failure, because success closes the window. An exception at any
                // step skips the later ones, so the caller's component is updated only after Save
                // has returned.
                enableUpdatePreview = false;
                BcCommonUtils.CheckAllFieldsAreValid(this);
                workingComponent.ValidityCheck(false);
                workingComponent.Save();
                component.CopyFrom(workingComponent);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                BcMessageBox.ShowError(this, ex.Message.ToString());
                enableUpdatePreview = true;
            }
        }

        #region Button functions

            private void buttonFile1_Click(object sender, RoutedEventArgs e)
            {
                String filepath = workingComponent.ImageFilePath;
                // A null FilePath means the component has no file yet, so the user components
                // folder is the base; otherwise it is the folder of the component's file, e.g.
                // "C:\x\comp.xml" gives "C:\x".
                if (workingComponent.FilePath == null)
                {
                    componentPath = BcComponentManager.Instance.UserComponentsDir;
                }
                else
                {
                    componentPath = System.IO.Path.GetDirectoryName(workingComponent.FilePath);
                }

                if (OpenDialog(ref filepath, componentPath))
                {
                    // The chosen path is passed through RemoveBasePath against componentPath
                    // before it is stored.
                    workingComponent.ImageFilePath = BcCommonUtils.RemoveBasePath(filepath, componentPath);
                }
                // Runs even when the dialog was cancelled; with ImageFilePath "chair.png" the name
                // becomes "chair".
                if (workingComponent.Name == null)
                {
                    workingComponent.Name = System.IO.Path.GetFileNameWithoutExtension(workingComponent.ImageFilePath);
                }
            }

            /// <summary>
            /// Returns true and replaces filepath only when the user confirms; on cancel filepath
            /// keeps its value. The starting folder is path if given, else the user components
            /// folder if that is set.
            /// </summary>
            private bool OpenDialog(ref String filepath, String path)
            {
                // Configure open dialog box
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                if (filepath != null)
                {
                    dlg.FileName = filepath;
                }
                if (path != null)
                {
                    dlg.InitialDirectory = path;
                }
                else if (BcComponentManager.Instance.UserComponentsDir != null)
                {
                    dlg.InitialDirectory = BcComponentManager.Instance.UserComponentsDir;
                }

                dlg.DefaultExt = ".jpg";
                dlg.Filter = "Image Files (*.jpg,*.gif,*.png)|*.jpg;*.gif;*.png";
                dlg.CheckFileExists = true;

                // Show open file dialog box
                Nullable<bool> result = dlg.ShowDialog();
                // ShowDialog returns a nullable bool, so both null and false count as cancel.
                if (result == true)
                {
                    // Save file name
                    filepath = dlg.FileName;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        #endregion

            /// <summary>
            /// Every PropertyChanged from workingComponent rebuilds the whole preview, subject to
            /// enableUpdatePreview.
            /// </summary>
            public void componentPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
            {
                UpdatePreview();
            }

            /// <summary>
            /// Builds a new BcComponentState and a new VisualComponent on each call and replaces
            /// the viewbox child, rather than updating the existing ones.
            /// </summary>
            private void UpdatePreview()
            {
                if (enableUpdatePreview)
                {
                    componentState = new BcComponentState(workingComponent, null);
                    visualComponent = new VisualComponent();
                    visualComponent.DisplayProfileSet = BcConfig.Instance.VisualDisplayProfile;
                    visualComponent.Component = componentState;
                    visualComponent.SelectionEnabled = false;
                    viewboxPreview.Child = visualComponent;
                }
            }

            private void buttonEditIP_Click(object sender, RoutedEventArgs e)
            {
                // The IP rights are edited in a child dialog owned by this window and are written
                // back only when it returns true.
                IPRightsWindow dlg = new IPRightsWindow();
                dlg.IpRights = workingComponent.IpRights;
                dlg.Owner = this;
                var result = dlg.ShowDialog();

                // Process data entered by user if dialog box is accepted
                if (result != null && result == true)
                {
                    workingComponent.IpRights = dlg.IpRights;
                }
            }

            private void buttonFont1_Click(object sender, RoutedEventArgs e)
            {
                String fontName = workingComponent.FontName;
                bool bold = workingComponent.FontBold;
                bool italic = workingComponent.FontItalic;
                // All three font values are written back together, and only if the dialog was
                // confirmed.
                if (BcCommonUtils.ChooseFontDialog(ref fontName, ref bold, ref italic))
                {
                    workingComponent.FontName = fontName;
                    workingComponent.FontBold = bold;
                    workingComponent.FontItalic = italic;
                }

            }

            #region Exporting images
            /// <summary>
            /// Returns true and replaces path with the chosen file only on confirmation.
            /// OverwritePrompt is off, so an existing file is replaced without asking when
            /// File.Create later opens it.
            /// </summary>
            private Boolean SaveDialog(ref String path)
            {
                // Configure save dialog box
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                if (path != null)
                {
                    dlg.FileName = path;
                }
                dlg.DefaultExt = ".jpg";
                dlg.Filter = "JPEG (.jpg)|*.jpg" + "|PNG Portable Network Graphics (.png)|*.png"
                    + "|GIF Compuserve Graphics Interchange (.gif)|*.gif"
                    + "|TIFF Tagged Image File Format (.tiff)|*.tiff";
                dlg.AddExtension = true;
                dlg.CheckPathExists = true;
                dlg.OverwritePrompt = false;
                dlg.ValidateNames = true;
                dlg.InitialDirectory = BcPathManager.Instance.UserExportDir;

                // Show save file dialog box
                Nullable<bool> result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // Save file name
                    path = dlg.FileName;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            private String getExportBaseName()
            {
                // The "N" format writes the GUID as 32 hex digits without hyphens, so the name is
                // "thumb_" followed by those 32 characters before CleanPathString runs.
                String filename = "thumb_" + workingComponent.CGuid.ToString("N");
                filename = BcCommonUtils.CleanPathString(filename);
                return filename;
            }

            /// <summary>
            /// Shrinks borderPreview to the thumbnail's aspect-correct size, asks for a target
            /// file, renders zbOuterWrapper at the viewbox's current size, encodes it by extension
            /// and writes it. The border size is reset to automatic afterwards.
            /// </summary>
            private void buttonExportThumbNail_Click(object sender, RoutedEventArgs e)
            {
                const int DEFAULTTHUMBBITMAPWIDTH = 500;
                const int DEFAULTTHUMBBITMAPHEIGHT = 100;
                int width = DEFAULTTHUMBBITMAPWIDTH;
                int height = DEFAULTTHUMBBITMAPHEIGHT;
                try
                {
                    String defaultBaseName = getExportBaseName();

                    double expectedBitmapWidth = THUMBBITMAPSIZE;
                    double expectedBitmapHeight = THUMBBITMAPSIZE;
                    double actualWidth = viewboxPreview.ActualWidth;
                    double actualHeight = viewboxPreview.ActualHeight;
                    // Example: a 300 by 200 viewbox gives a ratio of 1.5, so the height becomes
                    // 150 / 1.5 = 100 and the border is 150 by 100.
                    if (actualWidth >= actualHeight)
                    {
                        expectedBitmapHeight /= (actualWidth / actualHeight);
                    }
                    else
                    {
                        expectedBitmapWidth /= (actualHeight / actualWidth);
                    }
                    borderPreview.Width = expectedBitmapWidth;
                    borderPreview.Height = expectedBitmapHeight;

                    if (SaveDialog(ref defaultBaseName))
                    {
                        // The viewbox size is read after the dialog closes and truncated to whole
                        // pixels at 96 dpi.
                        width = (int)viewboxPreview.ActualWidth;
                        height = (int)viewboxPreview.ActualHeight;
                        RenderTargetBitmap bmp = new RenderTargetBitmap(
                            width, height, 96d, 96d, PixelFormats.Pbgra32);

                        bmp.Render(zbOuterWrapper);

                        // Lower-casing lets ".PNG" match. Extensions other than the four listed,
                        // such as ".jpeg", write nothing.
                        String ext = System.IO.Path.GetExtension(defaultBaseName).ToLower();
                        BitmapEncoder encoder;
                        if (ext == ".gif")
                        {
                            encoder = new GifBitmapEncoder();
                        }
                        else if (ext == ".png")
                        {
                            encoder = new PngBitmapEncoder();
                        }
                        else if (ext == ".tiff")
                        {
                            encoder = new TiffBitmapEncoder();
                        }
                        else if (ext == ".jpg")
                        {
                            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                            // The JPEG quality comes from the application settings.
                            jpgEncoder.QualityLevel = Settings.Default.JpgQuality;
                            encoder = jpgEncoder;
                        }
                        else
                        {
                            // The early return skips the reset after the try block, so the border
                            // is reset here.
                            borderPreview.Width = Double.NaN;
                            borderPreview.Height = Double.NaN;
                            return;
                        }
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                        // File.Create replaces any existing file at that path.
                        using (Stream file = System.IO.File.Create(defaultBaseName))
                        {
                            encoder.Save(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BcMessageBox.ShowError(this, ex.Message.ToString());
                }
                // NaN returns the border to automatic sizing after export, cancel or error.
                borderPreview.Width = Double.NaN;
                borderPreview.Height = Double.NaN;
            }

            #endregion

        /// <summary>
        /// Loads a XAML file's whole text into XamlCode; cancelling leaves the code unchanged.
        /// </summary>
        private void buttonFile3_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xaml";
            dlg.Filter = "XAML Files (*.xaml)|*.xaml";
            dlg.CheckFileExists = true;
            if (dlg.ShowDialog() == true)
            {
                workingComponent.XamlCode = File.ReadAllText(dlg.FileName);
            }
        }
    }
}
