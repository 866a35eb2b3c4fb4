/*
 * Holds the user's choices for exporting a game as an HTML page, a text file or a JPEG image, and
 * most setters raise PropertyChanged so a bound view can follow edits. The constructor loads the
 * option flags, map widths, JPEG quality, DPI and zoom level from the saved application settings.
 * It then proposes an output file name from the game and derives the map heights from the widths.
 * Setting either map width re-runs calcDimensions, which keeps each height in proportion to the
 * game table's length-to-width ratio. Once FullHTMLFilePath is set, its directory and base name
 * feed MakeLinkedFilePath, which names companion files placed next to the main export.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace lanbevo
{
    class BcGameExportParams : INotifyPropertyChanged
    {
        private eExportType exportType;
        private BcGame game;
        private String hTMLFilePath;
        /// <summary>
        /// Written only through the FullHTMLFilePath setter, which also splits it into
        /// exportFileDir and exportFileBaseName; those two stay null until then.
        /// </summary>
        private String fullHTMLFilePath;
        private String exportFileDir;
        private String exportFileBaseName;
        private String styleFile;
        private Boolean exportTextLog;
        private Boolean exportGridMinor;

        public BcGameExportParams(BcGame g, eExportType et)
        {
            game = g;
            exportType = et;
            // The style sheet name is fixed here and, unlike the options below, is not read from
            // the saved settings.
            styleFile = "lanbevo.css";
            // use previous values of these
            exportArmyNotes = Properties.Settings.Default.ExportArmyNotes;
            exportUnitDesc = Properties.Settings.Default.ExportUnitDesc;
            exportPointValues = Properties.Settings.Default.ExportPointValues;
            exportTextReport = Properties.Settings.Default.ExportTextReport;
            exportTextNotes = Properties.Settings.Default.ExportTextNotes;
            exportTextLog = Properties.Settings.Default.ExportTextLog;
            exportGridMajor = Properties.Settings.Default.ExportGridMajor;
            exportGridMinor = Properties.Settings.Default.ExportGridMinor;
            // The widths go straight into the fields, so calcDimensions is not triggered per
            // assignment; it runs once at the end of the constructor.
            mapDimWide = Properties.Settings.Default.MapDimWide;
            mapDimWideEx = Properties.Settings.Default.MapDimWideEx;
            // The quality is copied into the field as stored, without passing through the 1 to 100
            // range of JpgQuality, while DPI on the next line goes through its property and so is
            // clamped to 10 to 10000 and raises PropertyChanged.
            jpgQuality = Properties.Settings.Default.JpgQuality;
            DPI = Properties.Settings.Default.DPI;
            // A missing or empty saved zoom name falls back to Print. Otherwise the name is parsed
            // case-insensitively, so "print" matches Print, and a name that matches no member
            // makes Enum.Parse throw out of the constructor.
            if (Properties.Settings.Default.ExportZoomLevel2 == null || Properties.Settings.Default.ExportZoomLevel2.Length == 0)
            {
                zoomLevel = BcDisplayProfile.eZoomLevel.Print;
            }
            else
            {
                zoomLevel = (BcDisplayProfile.eZoomLevel)Enum.Parse(typeof(BcDisplayProfile.eZoomLevel), Properties.Settings.Default.ExportZoomLevel2, true);
            }
            // Proposes the default output name per export type: HTML and Text use the game file's
            // base name with a new extension, while Image uses the game's own export base name
            // with ".jpg".
            switch (exportType)
            {
                case eExportType.HTML:
                    hTMLFilePath = BcPathManager.GetBaseFileName(game.FileName, true);
                    hTMLFilePath += ".html";
                    break;
                case eExportType.Text:
                    hTMLFilePath = BcPathManager.GetBaseFileName(game.FileName, true);
                    hTMLFilePath += ".txt";
                    break;
                case eExportType.Image:
                    hTMLFilePath = game.getExportBaseName();
                    hTMLFilePath += ".jpg";
                    break;
            }
            // Runs last because it needs both the loaded widths and game, whose table supplies the
            // length-to-width ratio.
            calcDimensions();
        }
        public BcGame Game
        {
            get
            {
                return game;
            }
        }
        public Boolean ExtraImages
        {
            get
            {
                return extraImages;
            }
            set
            {
                extraImages = value;
                NotifyPropertyChanged("ExtraImages");
            }
        }
        public eExportType ExportType
        {
            get
            {
                return exportType;
            }
            set
            {
                exportType = value;
                NotifyPropertyChanged("ExportType");
            }
        }
        public Boolean ExportTextReport
        {
            get
            {
                return exportTextReport;
            }
            set
            {
                exportTextReport = value;
                NotifyPropertyChanged("ExportTextReport");
            }
        }
        public Boolean ExportTextNotes
        {
            get
            {
                return exportTextNotes;
            }
            set
            {
                exportTextNotes = value;
                NotifyPropertyChanged("ExportTextNotes");
            }
        }
        public Boolean ExportTextLog
        {
            get
            {
                return exportTextLog;
            }
            set
            {
                exportTextLog = value;
                NotifyPropertyChanged("ExportTextLog");
            }
        }

        public Boolean ExportGridMajor
        {
            get
            {
                return exportGridMajor;
            }
            set
            {
                exportGridMajor = value;
                NotifyPropertyChanged("ExportGridMajor");
            }
        }
        public Boolean ExportGridMinor
        {
            get
            {
                return exportGridMinor;
            }
            set
            {
                exportGridMinor = value;
                NotifyPropertyChanged("ExportGridMinor");
            }
        }
        public Boolean ExportPointValues
        {
            get
            {
                return exportPointValues;
            }
            set
            {
                exportPointValues = value;
                NotifyPropertyChanged("ExportPointValues");
            }
        }
        public Boolean ExportArmyNotes
        {
            get
            {
                return exportArmyNotes;
            }
            set
            {
                exportArmyNotes = value;
                NotifyPropertyChanged("ExportArmyNotes");
            }
        }
        public Boolean ExportUnitDesc
        {
            get
            {
                return exportUnitDesc;
            }
            set
            {
                exportUnitDesc = value;
                NotifyPropertyChanged("ExportUnitDesc");
            }
        }
        /// <summary>
        /// The 640 initializer never survives construction, because the constructor overwrites it
        /// with the saved setting.
        /// </summary>
        private int mapDimWide = 640;
        public int MapDimWide
        {
            get
            {
                return mapDimWide;
            }
            // There is no equality check, so every assignment re-derives the heights (possibly
            // raising MapDimLength first) and then notifies. The reported value is the one left
            // after calcDimensions raises widths below 10 to 10.
            set
            {
                mapDimWide = value;
                calcDimensions();
                NotifyPropertyChanged("MapDimWide");
            }
        }
        /// <summary>
        /// Normally derived from MapDimWide. A length set directly is replaced the next time either
        /// width changes.
        /// </summary>
        private int mapDimLength = 480;
        public int MapDimLength
        {
            get
            {
                return mapDimLength;
            }
            set
            {
                // Notifies only on a real change, so a width edit that leaves the derived height
                // the same raises no MapDimLength event.
                if (mapDimLength != value)
                {
                    mapDimLength = value;
                    NotifyPropertyChanged("MapDimLength");
                }
            }
        }
        private int mapDimWideEx = 1600;
        public int MapDimWideEx
        {
            get
            {
                return mapDimWideEx;
            }
            set
            {
                mapDimWideEx = value;
                calcDimensions();
                NotifyPropertyChanged("MapDimWideEx");
            }
        }
        private int mapDimLengthEx = 1200;
        public int MapDimLengthEx
        {
            get
            {
                return mapDimLengthEx;
            }
            set
            {
                if (mapDimLengthEx != value)
                {
                    mapDimLengthEx = value;
                    NotifyPropertyChanged("MapDimLengthEx");
                }
            }
        }
        public String HTMLFilePath
        {
            get
            {
                return hTMLFilePath;
            }
            set
            {
                hTMLFilePath = value;
                NotifyPropertyChanged("HTMLFilePath");
            }
        }
        public String StyleFile
        {
            get
            {
                return styleFile;
            }
            set
            {
                styleFile = value;
                NotifyPropertyChanged("StyleFile");
            }
        }
        public String FullHTMLFilePath
        {
            get
            {
                return fullHTMLFilePath;
            }
            set
            {
                // No PropertyChanged is raised here. For example, a path ending in folder "out"
                // and file "game.html" gives ExportFileDir as that folder and ExportFileBaseName
                // "game".
                fullHTMLFilePath = value;
                exportFileDir = Path.GetDirectoryName(fullHTMLFilePath);
                exportFileBaseName = Path.GetFileNameWithoutExtension(fullHTMLFilePath);
            }
        }
        public String ExportFileDir
        {
            get
            {
                return exportFileDir;
            }
        }
        public String ExportFileBaseName
        {
            get
            {
                return exportFileBaseName;
            }
        }
        private int jpgQuality = 75;
        public int JpgQuality
        {
            get
            {
                return jpgQuality;
            }
            set
            {
                // The new value is compared before clamping, then forced into 1 to 100; for
                // example 150 is stored and reported as 100.
                if (jpgQuality != value)
                {
                    jpgQuality = value;
                    if (jpgQuality < 1)
                    {
                        jpgQuality = 1;
                    }
                    else if (jpgQuality > 100)
                    {
                        jpgQuality = 100;
                    }
                    NotifyPropertyChanged("JpgQuality");
                }
            }
        }
        private int dpi = 96;
        public int DPI
        {
            get
            {
                return dpi;
            }
            set
            {
                // Same pattern as JpgQuality with the range 10 to 10000; for example 5 becomes 10.
                if (dpi != value)
                {
                    dpi = value;
                    if (dpi < 10)
                    {
                        dpi = 10;
                    }
                    else if (dpi > 10000)
                    {
                        dpi = 10000;
                    }
                    NotifyPropertyChanged("DPI");
                }
            }
        }
        /// <summary>
        /// These initial values are all replaced from the saved settings in the constructor, except
        /// extraImages, which is not loaded there and so starts as true.
        /// </summary>
        private Boolean exportPointValues = true;
        private Boolean exportTextReport = true;
        private Boolean exportTextNotes = true;
        private Boolean exportGridMajor = true;
        private Boolean exportArmyNotes = true;
        private Boolean exportUnitDesc = true;
        private BcDisplayProfile.eZoomLevel zoomLevel = BcDisplayProfile.eZoomLevel.Print;
        private Boolean extraImages = true;
        public BcDisplayProfile.eZoomLevel ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;
                NotifyPropertyChanged("ZoomLevel");
            }
        }
        public enum eExportType
        { 
            HTML,
            Text,
            Image
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public void NotifyPropertyChanged()
        {
            // A null property name tells listeners that every property may have changed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }
        /// <summary>
        /// Builds the base name, then the sub-name, then the extension, for example "game", "_map"
        /// and ".jpg" give "game_map.jpg". That name is returned, and its combination with the
        /// export directory comes back through fullPath. FullHTMLFilePath must be set first, since
        /// Path.Combine rejects a null directory.
        /// </summary>
        public String MakeLinkedFilePath(String subname, String ext, out String fullPath)
        {
            String nameWithExt = String.Format("{0}{1}{2}",
                ExportFileBaseName, subname, ext);
            fullPath = System.IO.Path.Combine(ExportFileDir, nameWithExt);
            return nameWithExt;
        }

        /// <summary>
        /// Widths below 10 are raised to 10 here without their own notification. Heights go through
        /// the MapDimLength properties, so listeners hear only real changes.
        /// </summary>
        private void calcDimensions()
        {
            if (mapDimWide < 10)
            {
                mapDimWide = 10;
            }
            if (mapDimWideEx < 10)
            {
                mapDimWideEx = 10;
            }
            // set heights from widths
            double wide = game.Table.WidthInternal;
            double ratio;
            double len = game.Table.LengthInternal;
            // A table with zero or negative width falls back to a ratio of 1, which avoids
            // dividing by zero and makes the map square.
            if (wide > 0)
            {
                ratio = len / wide;
            }
            else
            {
                ratio = 1;
            }
            // The height is truncated, not rounded. For example, a table 72 wide and 48 long gives
            // a ratio of 0.667, so a width of 640 yields 426.67 and a height of 426, with a floor
            // of 10.
            double exactLength = mapDimWide * ratio;
            int mapLength = (int)exactLength;
            if (mapLength < 10)
            {
                mapLength = 10;
            }
            MapDimLength = mapLength;
            exactLength = mapDimWideEx * ratio;
            mapLength = (int)exactLength;
            if (mapLength < 10)
            {
                mapLength = 10;
            }
            MapDimLengthEx = mapLength;
        }
    }
}
