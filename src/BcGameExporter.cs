/*
 * Exports a game as an XHTML report with per-round map images, as a plain-text report, or as a
 * single map image, driven as a finite state machine that advances one step per call to
 * DoExportWork. The caller sets ZoomBox, then calls DoExportWork repeatedly until it returns true;
 * each call runs one state operation, so long image renders are split into small steps between
 * which the UI can redraw the zoom box. A phase field sequences the whole job: image sets are
 * rendered first, recording each round's image link in exportTurnImages, and the report phase
 * later reads those links while writing one section per round. Maps wider than MAXWHOLEIMAGEWIDTH
 * are captured as a grid of panned zoom-box sections that are then merged into one bitmap at the
 * requested DPI. The text report is built in a StringBuilder whose indentation and bullets come
 * from a markup stack, while the HTML report is built as an XDocument in the XHTML namespace.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Text;
using System.Windows.Media;

/// <summary>
///  This class handles exporting a bcGame to an HTML file.
/// </summary>
namespace lanbevo
{
    /// <summary>
    /// Holds all export progress in fields, so one instance runs one export at a time; Reset
    /// prepares it for another run.
    /// </summary>
    class BcGameExporter
    {
        #region Constants

        const int MAXWHOLEIMAGEWIDTH = 1000;    // maximum width an image can be, above which will trigger composite image
        /// <summary>
        /// Size of each captured section when a map is too wide to render whole; setupImageMode
        /// trims either value to the map size, so a 1200 by 300 map is captured in 1000 by 300
        /// sections.
        /// </summary>
        const int DEFAULTIMAGESECTIONWIDTH = 1000;
        const int DEFAULTIMAGESECTIONHEIGHT = 500;

        const char tc_Space = ' ';

        #endregion

        #region Variables

        // Externally set:
        BcGameExportParams gameParams;      // params passed to us from main window
        /// <summary>
        /// Must be assigned through ZoomBox before the first DoExportWork call: setupImageMode
        /// resizes it in Section mode, and every render reads from it.
        /// </summary>
        ZoomBoxPanel zoomBox;               // canvas we get our data from

        // Export FSA
        eFSAState state;
        /// <summary>
        /// phase records which stage of the job is running and changes only in NextPhase, while
        /// state picks the operation for the next DoExportWork call; both start at their first enum
        /// member, Start and Init.
        /// </summary>
        eFSAPhase phase;

        // Export image
        eImageMode imageMode = eImageMode.Whole;
        /// <summary>
        /// Section size in use for the current image, copied from the defaults and possibly trimmed
        /// by setupImageMode.
        /// </summary>
        int imageSectionWidth = DEFAULTIMAGESECTIONWIDTH;
        int imageSectionHeight = DEFAULTIMAGESECTIONHEIGHT;

        /// <summary>
        /// Pixel size of the image being produced now; setupImageMode sets these from either the
        /// normal or the extra map dimensions, and the section and merge code use them as the grid
        /// bounds.
        /// </summary>
        int current_MapDimWide = 100;
        int current_MapDimLength = 100;

        // Step images:
        string curr_img_url;
        /// <summary>
        /// Target file and extension of the image being rendered; the extension picks the encoder
        /// in SaveBitmapFile.
        /// </summary>
        string curr_img_fullPath;
        string curr_img_extension;
        /// <summary>
        /// Sections captured so far for the current image, in row order (left to right, then down),
        /// which is the order MergeImageSectionsToBitmap lays them back out.
        /// </summary>
        List<RenderTargetBitmap> imageSectionRenderedList;
        /// <summary>
        /// One entry per round, indexed by ActiveRound: image stages store the map links and sizes
        /// here, and the report stage reads them back to reference each round's images.
        /// </summary>
        List<BcExportTurnsImages> exportTurnImages;
        /// <summary>
        /// Top-left position, in map pixels, of the next section to capture; its negation is passed
        /// to the zoom box as the pan.
        /// </summary>
        int imageSectionOffsetX;
        int imageSectionOffsetY;
        int sectionNumber;

        // XML <file>
        XDocument doc;
        /// <summary>
        /// Namespace applied to every element created through Tag, so the saved document declares
        /// XHTML as its default namespace.
        /// </summary>
        XNamespace ns = "http://www.w3.org/1999/xhtml";
        /// <summary>
        /// Elements kept across calls so later states can append to them: el_DivGame receives the
        /// intro, turns, rights and ending divs in that order, and el_turns is created on the first
        /// turn.
        /// </summary>
        XElement el_head;
        XElement el_body;
        XElement el_DivGame;
        XElement el_turns;

        // Text <file>
        StringBuilder docText;
        /// <summary>
        /// Current indentation in spaces, raised and lowered in steps of two by PushTextMarkUp and
        /// PopTextMarkUp.
        /// </summary>
        int textIndent;
        /// <summary>
        /// Nesting of text markup; its top entry decides heading underlines and bullet markers.
        /// </summary>
        Stack<eTextMarkUp> textMarkUpStack;

        #endregion

        #region Constructor and public methods

        /// <summary>
        /// Only stores the parameters; nothing is prepared until the first DoExportWork call.
        /// </summary>
        public BcGameExporter(BcGameExportParams p)
        {
            this.gameParams = p;
        }
        /// <summary>
        /// Write-only; must be set before exporting begins.
        /// </summary>
        public ZoomBoxPanel ZoomBox { set { this.zoomBox = value; } }

        /// <summary>
        /// Runs exactly one state operation and stores the state it returns, so the caller loops
        /// until this returns true. An exception from an image or file step propagates out before
        /// the assignment, leaving state at the step that threw.
        /// </summary>
        public bool DoExportWork()
        {
            switch (state)
            {
                case eFSAState.Start:
                    state = OpStart();
                    break;
                case eFSAState.Header:
                    state = OpHeader();
                    break;
                case eFSAState.CreateImage:
                    state = OpCreateImage();
                    break;
                case eFSAState.ImageSection:
                    state = OpImageSection();
                    break;
                case eFSAState.CompleteImage:
                    state = OpCompleteImage();
                    break;
                case eFSAState.ImageOnly:
                    state = OpImageOnly();
                    break;
                case eFSAState.Turn:
                    state = OpTurn();
                    break;
                case eFSAState.Save:
                    state = OpSave();
                    break;
                case eFSAState.CleanUp:
                    state = OpCleanUp();
                    break;
                case eFSAState.Complete:
                    state = OpComplete();
                    break;
            }
            // phase becomes Complete only inside NextPhase, called from OpStart after the last
            // stage's Complete state cycles back to Start; so the final call does nothing but
            // advance the phase and report done.
            return (phase == eFSAPhase.Complete);
        }
        /// <summary>
        /// Prepares the instance to run another export; these are also the values the fields start
        /// with, since Start and Init are the first enum members.
        /// </summary>
        public void Reset()
        {
            phase = eFSAPhase.Init;
            state = eFSAState.Start;
            doc = null;
        }
        #endregion

        #region Phase and state operations

        /// <summary>
        /// Looping back to Start makes the next call run OpStart, which advances the phase; this is
        /// how one stage hands over to the next.
        /// </summary>
        private eFSAState OpComplete()
        {
            return eFSAState.Start;
        }
        /// <summary>
        /// Advances phase along its fixed order and returns the new value. Init first resolves the
        /// output path, then HTML and Text go to FirstImageSet and Image goes to OneImageOnly.
        /// FirstImageSet goes to SecondImageSet only when ExtraImages is set, otherwise straight to
        /// ReportFile; ReportFile and OneImageOnly both end in Complete, which then stays put.
        /// </summary>
        private eFSAPhase NextPhase()
        {
            switch (phase)
            {
                case eFSAPhase.Init:
                    {
                        // set up all the fullpath details
                        setupFullPaths();

                        // switch depending on export type
                        switch (gameParams.ExportType)
                        {
                            case BcGameExportParams.eExportType.HTML:
                            case BcGameExportParams.eExportType.Text:
                                // HTML and Text reports both render per-round map images before
                                // writing the report text.
                                phase = eFSAPhase.FirstImageSet;
                                break;
                            case BcGameExportParams.eExportType.Image:
                                phase = eFSAPhase.OneImageOnly;
                                break;
                        }
                    }
                    break;

                case eFSAPhase.OneImageOnly:
                    phase = eFSAPhase.Complete;
                    break;

                case eFSAPhase.FirstImageSet:
                    if (gameParams.ExtraImages)
                    {
                        phase = eFSAPhase.SecondImageSet;
                    }
                    else
                    {
                        phase = eFSAPhase.ReportFile;
                    }
                    break;

                case eFSAPhase.SecondImageSet:
                    phase = eFSAPhase.ReportFile;
                    break;

                case eFSAPhase.ReportFile:
                    phase = eFSAPhase.Complete;
                    break;

                case eFSAPhase.Complete:
                    break;
            }
            return phase;
        }
        /// <summary>
        /// Called at the start of each stage: advances the phase and chooses its first state. Image
        /// stages rewind the game to the deployment round and size the image mode for the stage's
        /// dimensions; the report stage rewinds the round and starts with the header. When
        /// NextPhase returns Complete no case matches, so the default Complete state is kept while
        /// DoExportWork sees the finished phase.
        /// </summary>
        private eFSAState OpStart()
        {
            eFSAState next_state = eFSAState.Complete;

            switch(NextPhase())
            {
                case eFSAPhase.OneImageOnly:
                    next_state = eFSAState.CreateImage;
                    // Image-only export renders whatever round is currently active; no rewind is
                    // done here.
                    setupImageMode(gameParams.MapDimWide, gameParams.MapDimLength);
                    break;

                case eFSAPhase.FirstImageSet:
                    next_state = eFSAState.CreateImage;
                    // Every report-related stage starts from the deployment round, so image names
                    // and turn sections begin there and OpCompleteImage or OpTurn step forward
                    // from it.
                    gameParams.Game.ActiveRound = BcGame.DEPLOYMENT_ROUND;
                    setupImageMode(gameParams.MapDimWide, gameParams.MapDimLength);
                    break;

                case eFSAPhase.SecondImageSet:
                    next_state = eFSAState.CreateImage;
                    gameParams.Game.ActiveRound = BcGame.DEPLOYMENT_ROUND;
                    // The second image set uses the extra map dimensions, giving each round a
                    // second, differently sized image.
                    setupImageMode(gameParams.MapDimWideEx, gameParams.MapDimLengthEx);
                    break;

                case eFSAPhase.ReportFile:
                    gameParams.Game.ActiveRound = BcGame.DEPLOYMENT_ROUND;
                    next_state = eFSAState.Header;
                    break;
            }
            return next_state;
        }
        /// <summary>
        /// Turns the chosen file name into a full path, run once from NextPhase's Init step. Rooted
        /// paths are kept as they are. A bare file name such as game.htm is placed in a folder
        /// named after ExportFileBaseName under the user export directory, created if needed, with
        /// the style sheet copied beside it for HTML exports; a relative path that has a folder,
        /// such as sub\game.htm, is simply placed under the export directory.
        /// </summary>
        private void setupFullPaths()
        {
            // if FullHTMLFilePath isn't set, use just the filename in HTMLFilePath
            if (String.IsNullOrEmpty(gameParams.FullHTMLFilePath))
            {
                gameParams.FullHTMLFilePath = gameParams.HTMLFilePath;
            }

            // if FullHTMLFilePath is not fully qualified, then add with individual user's directory
            if (!System.IO.Path.IsPathRooted(gameParams.FullHTMLFilePath))
            {
                // if HTMLFilePath has a directory then (presumably from user adding a path in the Save-As dialogbox)
                // no need to modify it; else we need create a directory for this game and also modify HTMLFilePath
                string subDirectory = System.IO.Path.GetDirectoryName(gameParams.FullHTMLFilePath);

                // An empty directory part means only a file name was given.
                if (subDirectory.Length == 0)
                {
                    // no directory, so form up into it's own sub directory
                    // get the title
                    string subName = gameParams.ExportFileBaseName;

                    // add base directory
                    String subPath = System.IO.Path.Combine(BcPathManager.Instance.UserExportDir, subName);

                    // Any failure here is logged and not rethrown, so FullHTMLFilePath can remain
                    // relative, and later file writes then resolve it against the process's
                    // current directory.
                    try
                    {
                        // create if not exist
                        if(!Directory.Exists(subPath))
                        {
                            Directory.CreateDirectory(subPath);
                        }

                        // copy style file (if not already there for this game)
                        if(gameParams.ExportType == BcGameExportParams.eExportType.HTML)
                        {
                            String styleSourcePath = System.IO.Path.Combine(BcPathManager.Instance.UserExportDir, gameParams.StyleFile);
                            String styleDestPath = System.IO.Path.Combine(subPath, gameParams.StyleFile);
                            if (!File.Exists(styleDestPath))
                            {
                                // Existing style sheets in the game folder are left alone, and the
                                // existence check keeps Copy from throwing on a second export into
                                // the same folder.
                                File.Copy(styleSourcePath, styleDestPath, false); // false: no overwrite
                            }
                        }

                        // hmtlFilePath include subdir
                        gameParams.FullHTMLFilePath = System.IO.Path.Combine(subPath, gameParams.FullHTMLFilePath);
                    }
                    catch (Exception ex)
                    {
                        BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating sub-dir");
                    }
                }

                else
                {
                    // add base directory
                    gameParams.FullHTMLFilePath = System.IO.Path.Combine(BcPathManager.Instance.UserExportDir, gameParams.FullHTMLFilePath);
                }
            }
        }
        /// <summary>
        /// Prepares image state for one image stage. The per-round link list is created only once
        /// per export, sized by NumActualRounds, so the second image set fills further fields of
        /// the entries written by the first. Widths above MAXWHOLEIMAGEWIDTH select Section mode:
        /// the zoom box is shrunk to one section and given the map's full width as its virtual
        /// width, e.g. a 2500 by 1800 map is captured as 1000 by 500 views. Otherwise Whole mode
        /// renders the zoom box in one pass.
        /// </summary>
        private void setupImageMode(int wide, int length)
        {
            // allocate the list for image links
            if (exportTurnImages == null)
            {
                exportTurnImages = new List<BcExportTurnsImages>(gameParams.Game.NumActualRounds);
                for (int i = 0; i < gameParams.Game.NumActualRounds; i++)
                {
                    exportTurnImages.Add(new BcExportTurnsImages());
                }
            }

            // current image sizes
            current_MapDimWide = wide;
            current_MapDimLength = length;

            // set up the zoom box for the export image
            if (current_MapDimWide > MAXWHOLEIMAGEWIDTH)
            {
                // going to need composite of sections
                imageMode = eImageMode.Section;
                imageSectionWidth = DEFAULTIMAGESECTIONWIDTH;
                imageSectionHeight = DEFAULTIMAGESECTIONHEIGHT;
                if(imageSectionWidth > current_MapDimWide)
                {
                    imageSectionWidth = current_MapDimWide;
                }
                if(imageSectionHeight > current_MapDimLength)
                {
                    imageSectionHeight = current_MapDimLength;
                }

                // the zoom box Width and Height represent the encapsulating scrollviewer
                zoomBox.Width = imageSectionWidth;
                zoomBox.Height = imageSectionHeight;

                // the map image width represents the virtual width of the contents of the base panel
                zoomBox.SetZoomForVirtualWidth(current_MapDimWide);
            }
            else
            {
                // will be able to do image in one fell swoop
                imageMode = eImageMode.Whole;
            }
        }
        /// <summary>
        /// Starts the report: builds the XHTML skeleton or a fresh text buffer and markup stack,
        /// writes the overview and army lists, then hands over to the per-round Turn state. OpTurn
        /// relies on OpStart having set the active round to deployment.
        /// </summary>
        private eFSAState OpHeader()
        {
            switch (gameParams.ExportType)
            {
                case BcGameExportParams.eExportType.HTML:
                    SetupXMLDoc();
                    SaveIntroduction();
                    break;
                case BcGameExportParams.eExportType.Text:
                    docText = new StringBuilder();
                    textMarkUpStack = new Stack<eTextMarkUp>();
                    SaveIntroduction_Text();
                    break;
            }

            return eFSAState.Turn;
        }
        /// <summary>
        /// Prepares and, in Whole mode, finishes one map image for the active round. For reports
        /// the file name is built from the stage and round, e.g. round 3 gives _map03 in the first
        /// set and _mapEx03 in the second, always as .jpg, and the returned link and current size
        /// are recorded in that round's exportTurnImages entry. In Section mode nothing is rendered
        /// yet; the section list and offsets are reset and control passes to ImageSection.
        /// </summary>
        private eFSAState OpCreateImage() 
        {
            eFSAState nextState = eFSAState.CompleteImage;

            try
            {
                // create full path of image file name
                if (gameParams.ExportType == BcGameExportParams.eExportType.Image)
                {
                    // use the path provided by dialog boxes, no link
                    curr_img_extension = Path.GetExtension(gameParams.FullHTMLFilePath).ToLower();
                    curr_img_fullPath = gameParams.FullHTMLFilePath;

                    BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Export to Image: " + curr_img_fullPath);
                }
                else
                {
                    String mapLabel = (phase == eFSAPhase.FirstImageSet) ? "map" : "mapEx";
                    // {1:00} pads the round number to at least two digits, so round 3 becomes 03.
                    String mapNumber = String.Format("_{0}{1:00}", mapLabel, gameParams.Game.ActiveRound);
                    curr_img_extension = ".jpg";
                    curr_img_url = gameParams.MakeLinkedFilePath(mapNumber, curr_img_extension, out curr_img_fullPath);

                    // make a note of the link in the export table
                    if (phase == eFSAPhase.FirstImageSet)
                    {
                        // ActiveRound must be below NumActualRounds, the list's size, or this
                        // indexer throws and the export fails with the generic error below.
                        exportTurnImages[gameParams.Game.ActiveRound].Map = curr_img_url;
                        exportTurnImages[gameParams.Game.ActiveRound].MapDimWide = current_MapDimWide;
                        exportTurnImages[gameParams.Game.ActiveRound].MapDimLength = current_MapDimLength;
                    }
                    else
                    {
                        exportTurnImages[gameParams.Game.ActiveRound].MapEx = curr_img_url;
                        exportTurnImages[gameParams.Game.ActiveRound].MapDimWideEx = current_MapDimWide;
                        exportTurnImages[gameParams.Game.ActiveRound].MapDimLengthEx = current_MapDimLength;
                    }
                }

                // save once or in sections
                if (imageMode == eImageMode.Whole)
                {
                    // Whole export is straightforward
                    BitmapSource bs = RenderVisualToBitmap(current_MapDimWide, current_MapDimLength, gameParams.DPI, zoomBox);
                    SaveBitmapFile(bs, curr_img_fullPath, curr_img_extension);
                }
                else
                {
                    // setup composite for encoding later
                    imageSectionRenderedList = new List<RenderTargetBitmap>();
                    imageSectionOffsetX = 0;
                    imageSectionOffsetY = 0;

                    nextState = eFSAState.ImageSection;
                }
            }
            catch (Exception ex)
            {
                // The original exception is logged and replaced by a plain Exception with a fixed
                // message, so callers receive no inner exception.
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating map image");

                throw new Exception("Error occured creating map image");
            }

            return nextState;
        }
        /// <summary>
        /// Captures the current zoom-box view as one section, then moves to the next section
        /// position, left to right and then down. The pan for the next section is set at the end of
        /// this call and rendered on the next one, which gives the UI time to apply it. Example: a
        /// 2500 by 1200 map with 1000 by 500 sections steps X through 0, 1000, 2000, wraps at 3000,
        /// and finishes after nine captures when Y reaches 1500.
        /// </summary>
        private eFSAState OpImageSection()
        {
            eFSAState nextState = eFSAState.CompleteImage;

            try
            {
                sectionNumber++;

                // in Section mode need to return to main thread for UI
                // and give the UI a chance to update the zoom box (usually go through loop twice per complete section)

                // use the zoom box
                RenderTargetBitmap bm = new RenderTargetBitmap(imageSectionWidth, imageSectionHeight, 96, 96, PixelFormats.Pbgra32);
                bm.Render(zoomBox);
                imageSectionRenderedList.Add(bm);

                // move to next section
                imageSectionOffsetX += imageSectionWidth;
                if (imageSectionOffsetX >= current_MapDimWide)
                {
                    imageSectionOffsetX = 0;
                    imageSectionOffsetY += imageSectionHeight;
                }

                // complete?
                if (imageSectionOffsetY < current_MapDimLength)
                {
                    nextState = eFSAState.ImageSection;
                    zoomBox.SetPan(-1 * imageSectionOffsetX, -1 * imageSectionOffsetY);
                }
                else
                {
                    // make sure map is back to start position!
                    zoomBox.SetPan(0, 0);

                    // All sections are captured: they are merged at the requested DPI and written
                    // to the file chosen in OpCreateImage, and the state falls through to
                    // CompleteImage.
                    BitmapSource bs = MergeImageSectionsToBitmap(current_MapDimWide, current_MapDimLength, gameParams.DPI);
                    SaveBitmapFile(bs, curr_img_fullPath, curr_img_extension);

                    bs = null;
                }
            }
            catch (Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating map image");
                throw new Exception("Error occured creating map image");
            }

            return nextState;
        }
        /// <summary>
        /// Runs after each finished image. An image-only export goes to ImageOnly; a report stage
        /// moves to the next round and renders again until IsLastDefinedRound, then returns
        /// Complete, which leads back through OpStart to the next stage. The forced collection runs
        /// after every image, so large bitmaps from one round can be reclaimed before the next
        /// round allocates its own.
        /// </summary>
        private eFSAState OpCompleteImage()
        {
            eFSAState state = eFSAState.Complete;

            if (phase == eFSAPhase.OneImageOnly)
            {
                state = eFSAState.ImageOnly;
            }
            // were are more turns?
            else if (!gameParams.Game.IsLastDefinedRound)
            {
                state = eFSAState.CreateImage;
                gameParams.Game.ActiveRound = gameParams.Game.ActiveRound + 1;
            }

            // wait for all resources to be freed before alloc again
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return state;
        }
        /// <summary>
        /// Writes the report section for the active round, one round per call, then advances the
        /// round; after the last defined round it moves to Save.
        /// </summary>
        private eFSAState OpTurn()
        {
            switch(gameParams.ExportType)
            {
                case BcGameExportParams.eExportType.HTML:
                    SaveTurn();
                    break;
                case BcGameExportParams.eExportType.Text:
                    SaveTurn_Text();
                    break;
            }

            // more turns?
            if (!gameParams.Game.IsLastDefinedRound)
            {
                gameParams.Game.ActiveRound = gameParams.Game.ActiveRound + 1;
                return eFSAState.Turn;
            }

            return eFSAState.Save;
        }
        /// <summary>
        /// Nothing remains to write after a single image, so it goes straight to cleanup.
        /// </summary>
        private eFSAState OpImageOnly()
        {
            return eFSAState.CleanUp;
        }
        /// <summary>
        /// Finishes the report: the rights block and ending are appended, then the result is
        /// written to FullHTMLFilePath, which the text export also uses as its output path.
        /// </summary>
        private eFSAState OpSave()
        {
            switch(gameParams.ExportType)
            {
                case BcGameExportParams.eExportType.HTML:
                    SaveIPR();
                    SaveEnding();
                    doc.Save(gameParams.FullHTMLFilePath);
                    BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Export to HTML: " + gameParams.FullHTMLFilePath);
                    break;
                case BcGameExportParams.eExportType.Text:
                    SaveIPR_Text();
                    SaveEnding_Text();
                    SaveTextFile();
                    BcLogger.Instance.Log(BcLogger.LogEntryType.Info, "Export to Text: " + gameParams.FullHTMLFilePath);
                    break;
            }

            return eFSAState.CleanUp;
        }
        /// <summary>
        /// Drops the image lists so the next export creates them afresh, then copies the chosen
        /// options into the application settings.
        /// </summary>
        private eFSAState OpCleanUp()
        {
            imageSectionRenderedList = null;
            exportTurnImages = null;

            SaveExportOptions();

            // wait for all resources to be freed before alloc again
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return eFSAState.Complete;
        }
        #endregion

        #region Save export options

        /// <summary>
        /// Copies the export choices back into Properties.Settings.Default; only the in-memory
        /// values change in this method, as Save is not called here. The zoom level is stored as a
        /// string in the general "g" format.
        /// </summary>
        private void SaveExportOptions()
        {
            Properties.Settings.Default.ExportPointValues = gameParams.ExportPointValues;
            Properties.Settings.Default.ExportArmyNotes = gameParams.ExportArmyNotes;
            Properties.Settings.Default.ExportUnitDesc = gameParams.ExportUnitDesc;
            Properties.Settings.Default.ExportTextReport = gameParams.ExportTextReport;
            Properties.Settings.Default.ExportTextNotes = gameParams.ExportTextNotes;
            Properties.Settings.Default.ExportTextLog = gameParams.ExportTextLog;
            Properties.Settings.Default.ExportGridMajor = gameParams.ExportGridMajor;
            Properties.Settings.Default.ExportGridMinor = gameParams.ExportGridMinor;
            Properties.Settings.Default.MapDimWide = gameParams.MapDimWide;
            Properties.Settings.Default.MapDimWideEx = gameParams.MapDimWideEx;
            Properties.Settings.Default.JpgQuality = gameParams.JpgQuality;
            Properties.Settings.Default.DPI = gameParams.DPI;
            Properties.Settings.Default.ExportZoomLevel2 = gameParams.ZoomLevel.ToString("g");
        }

        #endregion

        #region Save file helpers

        /// <summary>
        /// Writes the text report as UTF-8 bytes to FullHTMLFilePath. FileMode.Create replaces any
        /// existing file, and FileShare.Read lets others open it for reading while it is written.
        /// Failures are logged and rethrown as a plain Exception.
        /// </summary>
        private void SaveTextFile()
        {
            try
            {
                FileInfo fi = new FileInfo(gameParams.FullHTMLFilePath);
                FileStream fs = fi.Open(System.IO.FileMode.Create, FileAccess.Write, FileShare.Read);

                // write Text to file 
                Encoding utf8Encoding = new UTF8Encoding(true); // Note the BOM setting

                byte[] fc = utf8Encoding.GetBytes(this.docText.ToString());
                fs.Write(fc, 0, fc.Length);

                // close text output 
                fs.Close();
            }
            catch (Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating text file");
                throw new Exception("Error occured creating text file");
            }
        }
        #endregion

        #region Save file helpers

        /// <summary>
        /// Pushes markup and widens the indent by two for ul, indent, bullet and bullet_plus;
        /// headings and li only change the stack top. Each push must be paired with PopTextMarkUp
        /// so the indent returns to its previous value.
        /// </summary>
        private void PushTextMarkUp(eTextMarkUp v)
        {
            textMarkUpStack.Push(v);

            switch (v)
            {
                case eTextMarkUp.ul:
                    textIndent += 2;
                    break;
                case eTextMarkUp.indent:
                    textIndent += 2;
                    break;

                case eTextMarkUp.bullet:
                case eTextMarkUp.bullet_plus:
                    textIndent += 2;
                    break;
            }
        }
        /// <summary>
        /// Reverses PushTextMarkUp for the top entry; popping an empty stack is ignored and leaves
        /// the indent alone.
        /// </summary>
        private void PopTextMarkUp()
        {
            if (textMarkUpStack.Count == 0)
                return;

            eTextMarkUp v = textMarkUpStack.Pop();

            switch (v)
            {
                case eTextMarkUp.ul:
                    textIndent -= 2;
                    break;
                case eTextMarkUp.indent:
                    textIndent -= 2;
                    break;

                case eTextMarkUp.bullet:
                case eTextMarkUp.bullet_plus:
                    textIndent -= 2;
                    break;
            }
        }
        /// <summary>
        /// Top of the markup stack, or none when the stack is empty.
        /// </summary>
        private eTextMarkUp ActiveTextMarkUp 
        { 
            get 
            {
                if (textMarkUpStack.Count == 0)
                    return eTextMarkUp.none;

                return textMarkUpStack.Peek();
            } 
        }
        /// <summary>
        /// Prefixes text with the current indent, plus a "- " or "+ " marker when the top markup is
        /// a bullet. Example: inside a unit (ul, li, indent, bullet) the indent is 6, giving six
        /// spaces then "- ". At zero indent the text is returned unchanged and no marker is added.
        /// </summary>
        private string IndentedText(string text)
        {
            if (textIndent <= 0)
                return text;

            // indent phrase
            string indent = new string(tc_Space, textIndent);

            // if bullet, add point
            switch (this.ActiveTextMarkUp)
            {
                case eTextMarkUp.bullet:
                    indent += "- ";
                    break;
                case eTextMarkUp.bullet_plus:
                    indent += "+ ";
                    break;
            }
            
            return indent + text;
        }
        /// <summary>
        /// Appends one line in the style of the top markup: h1 is underlined with '=' of the same
        /// length, h2 and h3 are preceded by a blank line and underlined with '-'. The underline
        /// gets the same indent as the text, and empty heading text gets no underline. Example:
        /// "Overview" as h2 gives a blank line, "Overview", then eight dashes.
        /// </summary>
        private void TextLine(string text)
        {
            string under = null;

            switch (this.ActiveTextMarkUp)
            {
                case eTextMarkUp.h1:
                    if (text.Length > 0)
                    {
                        under = new string('=', text.Length);
                    }
                    break;

                case eTextMarkUp.h2:
                    docText.AppendLine();
                    if (text.Length > 0)
                    {
                        under = new string('-', text.Length);
                    }
                    break;

                case eTextMarkUp.h3:
                    docText.AppendLine();
                    if (text.Length > 0)
                    {
                        under = new string('-', text.Length);
                    }
                    break;
            }
            docText.AppendLine(IndentedText(text));
            if (under != null)
            {
                docText.AppendLine(IndentedText(under));
            }
        }
        /// <summary>
        /// Appends numNewLines empty lines; zero or a negative count appends nothing.
        /// </summary>
        private void TextBlankLines(int numNewLines)
        {
            for (int i = 0; i < numNewLines; i++)
            {
                docText.AppendLine();
            }
        }
        /// <summary>
        /// Each heading helper pushes its own markup around a single TextLine so only that one line
        /// is styled.
        /// </summary>
        private void Text_h1( string text )
        {
            PushTextMarkUp(eTextMarkUp.h1);
            TextLine(text);
            PopTextMarkUp();
        }
        private void Text_h2(string text)
        {
            PushTextMarkUp(eTextMarkUp.h2);
            TextLine(text);
            PopTextMarkUp();
        }
        private void Text_h3(string text)
        {
            PushTextMarkUp(eTextMarkUp.h3);
            TextLine(text);
            PopTextMarkUp();
        }
        #endregion

        #region Save text data - variables

        /// <summary>
        /// Writes the text report's title and overview: scenario and location when set, the date
        /// only when later than DateTime.MinValue, the opening round's text reports from state 0,
        /// then both army lists.
        /// </summary>
        private void SaveIntroduction_Text()
        {
            Text_h1(gameParams.Game.GameTitle);

            Text_h2("Overview");
            if (gameParams.Game.Scenario != null)
            {
                TextLine("Scenario: " + gameParams.Game.Scenario);
            }
            if (gameParams.Game.Location != null)
            {
                TextLine("Location: " + gameParams.Game.Location);
            }
            DateTime dt = gameParams.Game.DatePlayed;
            if (dt > DateTime.MinValue)
            {
                TextLine("Date played: " + gameParams.Game.DatePlayed.ToLongDateString());
            }
            
            // text at start:
            this.AddTextReports_Text(gameParams.Game.GetState(0));

            // lists of armies
            this.SaveArmyList_Text(gameParams.Game.ArmyA);
            this.SaveArmyList_Text(gameParams.Game.ArmyB);
        }
        /// <summary>
        /// Lists one army: heading, optional general and notes, then each unit inside a ul so units
        /// indent by two. lastCat carries the previous unit's category so a category line appears
        /// only when it changes. The points total is shown only when point values are exported and
        /// the army has points.
        /// </summary>
        private void SaveArmyList_Text( BcArmy army)
        {
            Text_h3(army.Name);

            if (army.General != null)
            {
                TextLine(String.Format("General: {0}", army.General));
            }
            if (army.Notes.IsReadable && gameParams.ExportArmyNotes)
            {
                TextLine( army.Notes.ToString());
            }

            PushTextMarkUp(eTextMarkUp.ul);

            string lastCat = null;

            foreach (BcUnit unit in army.Units)
            {
                SaveArmyUnit_Text(unit, ref lastCat);
            }

            if (gameParams.ExportPointValues && army.Points > 0)
            {
                PushTextMarkUp(eTextMarkUp.li);
                Text_h3(String.Format("Total: {0} points", army.Points));
                PopTextMarkUp();
            }

            PopTextMarkUp();
        }
        /// <summary>
        /// Writes one unit inside li: a category line when the category differs from the previous
        /// one (a null category never starts a new group), then "(label) name [points]", or without
        /// the bracket when points are not exported. Specials are joined with ", " into one "+ "
        /// bullet, and description and notes each become "- " bullet blocks nested under indent; a
        /// blank line follows every unit.
        /// </summary>
        private void SaveArmyUnit_Text(BcUnit unit, ref string lastCategory)
        {
            if (lastCategory != unit.Category && unit.Category != null)
            {
                lastCategory = unit.Category;

                this.TextBlankLines(1);

                PushTextMarkUp(eTextMarkUp.li);
                TextLine( lastCategory + ":");
                PopTextMarkUp();
            }

            PushTextMarkUp(eTextMarkUp.li);
            if (gameParams.ExportPointValues)
            {
                TextLine( String.Format( "({0}) {1} [{2}]", unit.IndexedLabel, unit.NumberOfDisplayName, unit.PointsLabel));
            }
            else
            {
                TextLine( String.Format( "({0}) {1}", unit.IndexedLabel, unit.NumberOfDisplayName));
            }

            // specials
            if (unit.Specials.Count > 0)
            {
                StringBuilder specialsBuilder = new StringBuilder();
                foreach (BcSpecialModel spm in unit.Specials)
                {
                    if (specialsBuilder.Length > 0) specialsBuilder.Append(", ");

                    specialsBuilder.Append(spm.Name);
                }

                PushTextMarkUp(eTextMarkUp.indent);
                PushTextMarkUp(eTextMarkUp.bullet_plus);
                AddTextBlock_Text(specialsBuilder.ToString());
                PopTextMarkUp();
                PopTextMarkUp();
            }

            // unit description
            if (unit.Description != null && unit.Description.Length > 0 && gameParams.ExportUnitDesc)
            {
                PushTextMarkUp(eTextMarkUp.indent);
                PushTextMarkUp(eTextMarkUp.bullet);
                AddTextBlock_Text(unit.Description);
                PopTextMarkUp();
                PopTextMarkUp();
            }

            // notes
            if (unit.Notes.IsReadable && gameParams.ExportArmyNotes)
            {
                PushTextMarkUp(eTextMarkUp.indent);
                PushTextMarkUp(eTextMarkUp.bullet);
                AddTextBlock_Text(unit.Notes.ToString());
                PopTextMarkUp();
                PopTextMarkUp();
            }

            TextBlankLines(1);
            PopTextMarkUp();
        }
        /// <summary>
        /// Writes one round: its title as h2, then an [img] tag for each image link recorded by the
        /// image stages, then that round's text reports. A round with no recorded image gets no
        /// tag.
        /// </summary>
        private void SaveTurn_Text()
        {
            int rnd = gameParams.Game.ActiveRound;

            Text_h2(gameParams.Game.RoundTitle(rnd, true));
            if (exportTurnImages[rnd].Map != null)
            {
                PushTextMarkUp(eTextMarkUp.indent);
                TextLine(String.Format("[img]{0}[/img]", exportTurnImages[rnd].Map));
                PopTextMarkUp();
            }
            if (exportTurnImages[rnd].MapEx != null)
            {
                PushTextMarkUp(eTextMarkUp.indent);
                TextLine(String.Format("[img]{0}[/img]", exportTurnImages[rnd].MapEx));
                PopTextMarkUp();
            }

            // the text (if any) for that round
            this.AddTextReports_Text(gameParams.Game.ActiveState);
        }
        /// <summary>
        /// Empty, so the text report carries no rights section.
        /// </summary>
        private void SaveIPR_Text()
        {
        }
        /// <summary>
        /// Two blank lines, then the program name and web address.
        /// </summary>
        private void SaveEnding_Text()
        {
            TextBlankLines(2);

            TextLine( String.Format( "Built with {0}.", BcPathManager.BCPROGNAME));
            TextLine( String.Format("{0}", BcPathManager.BCWEBADDRESS.ToString()));
        }
        #endregion

        #region Save XML data - variables

        /// <summary>
        /// Builds the XHTML skeleton: XML declaration, XHTML 1.1 doctype and html root, a head with
        /// title, style sheet link and meta tags naming the program, its version, purpose and the
        /// game's guid and revision, and a body holding a header with the title and the bc_game div
        /// that later steps fill.
        /// </summary>
        private void SetupXMLDoc()
        {
            doc =
                new XDocument(
                    new XDeclaration("1.0", "UTF-8", null), // note must use UTF-8 for new lines 
                    new XDocumentType("html", "-//W3C//DTD XHTML 1.1//EN", "http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd", null),
                    new XElement(ns + "html")
                );

            // <head>
            // note: making the title element start on a new line makes the eout file work in
            // Safari and Chrome, though <title> need not be on its own line
            el_head = new XElement(ns + "head");

            string title = "Battle Chronicler - " + gameParams.Game.GameTitle;
			XMLUtil.AddElementTextValue(el_head, ns + "title", title);

            // The href is the bare style file name, resolved relative to the saved HTML file,
            // which is where setupFullPaths copies it for new game folders.
            XElement el_link = new XElement(ns + "link",
                new XAttribute("rel", "StyleSheet"),
                new XAttribute("type", "text/css"),
                new XAttribute("href", gameParams.StyleFile)
			);
            el_head.Add(el_link);


            // metas
			el_head.Add( new XElement(ns + "meta", 
                new XAttribute("name", "creator"),
                new XAttribute("content", BcPathManager.BCPROGNAME )));
			el_head.Add( new XElement(ns + "meta", 
                new XAttribute("name", "version"),
                new XAttribute("content", BcPathManager.ProgramVersion())));
            el_head.Add(new XElement(ns + "meta",
                new XAttribute("name", "creatorurl"),
                new XAttribute("content", BcPathManager.BCWEBADDRESS)));
            el_head.Add(new XElement(ns + "meta",
                new XAttribute("name", "purpose"),
                new XAttribute("content", "game")));
            el_head.Add(new XElement(ns + "meta",
                new XAttribute("name", "gameguid"),
                new XAttribute("content", gameParams.Game.CGuid.ToString())));
            el_head.Add(new XElement(ns + "meta",
                new XAttribute("name", "gamerev"),
                new XAttribute("content", gameParams.Game.Revision.ToString())));

			doc.Root.Add(el_head);

            // body
            el_body = new XElement(ns + "body");
            doc.Root.Add(el_body);

            // heading - a couple of divs
            XElement el_DivHeader = Div("bc_header");
            XElement el_DivTitle = Div("bc_title");

            // main title for whole document
            el_DivHeader.Add(el_DivTitle);
            XMLUtil.AddElementTextValue(el_DivTitle, ns + "h1", gameParams.Game.GameTitle);
            el_body.Add(el_DivHeader);

            // main element for game
            el_DivGame = Div("bc_game");
            el_body.Add(el_DivGame);
        }
        /// <summary>
        /// Adds the bc_intro div: overview heading, scenario, location and date lines as h5 when
        /// present, the opening round's text, then both army lists. Must run after SetupXMLDoc,
        /// which creates el_DivGame.
        /// </summary>
        private void SaveIntroduction()
        {
            // intro element
            XElement el_DivIntro = Div("bc_intro");
            el_DivGame.Add(el_DivIntro);
            XMLUtil.AddElementTextValue(el_DivIntro, ns + "h2", "Overview");
            if (gameParams.Game.Scenario != null)
            {
                XMLUtil.AddElementTextValue(el_DivIntro, ns + "h5", "Scenario: " + gameParams.Game.Scenario);
            }
            if (gameParams.Game.Location != null)
            {
                XMLUtil.AddElementTextValue(el_DivIntro, ns + "h5", "Location: " + gameParams.Game.Location);
            }
            DateTime dt = gameParams.Game.DatePlayed;
            if (dt > DateTime.MinValue)
            {
                XMLUtil.AddElementTextValue(el_DivIntro, ns + "h5", "Date played: " + gameParams.Game.DatePlayed.ToLongDateString());
            }

            // text at start:
            this.AddTextReports(el_DivIntro, gameParams.Game.GetState(0));

            // armies
            this.SaveArmyList(el_DivIntro, gameParams.Game.ArmyA);
            this.SaveArmyList(el_DivIntro, gameParams.Game.ArmyB);
        }
        /// <summary>
        /// Adds the rights div and lets the game fill it with its own HTML.
        /// </summary>
        private void SaveIPR()
        {
            XElement el_DivIPR = Div("bc_ipr");
            el_DivGame.Add(el_DivIPR);

            gameParams.Game.AddIPRightsAsHTML(el_DivIPR);
        }
        /// <summary>
        /// Builds "Built with" followed by a link to the program's web address, a line break, and
        /// the logo image linked to the same address; the logo src is a bare file name resolved
        /// beside the HTML file.
        /// </summary>
        private void SaveEnding()
        {
            XElement el_DivEnding = Div("bc_ending");
            el_DivGame.Add(el_DivEnding);
            el_DivEnding.Add("Built with ");

            // link to url,name
            XElement el_link = Tag("a");
            el_DivEnding.Add(el_link);
            el_link.SetAttributeValue("href", BcPathManager.BCWEBADDRESS.ToString());
            el_link.Add(BcPathManager.BCPROGNAME);

            el_DivEnding.Add(Tag("br"));

            // icon image
            el_link = Tag("a");
            el_DivEnding.Add(el_link);
            el_link.SetAttributeValue("href", BcPathManager.BCWEBADDRESS.ToString());

            XElement el_img = Tag("img");
            el_img.SetAttributeValue("src", "batchronlogo1_75.png");
            el_img.SetAttributeValue("alt", "Built with Battle Chronicler");
            el_link.Add(el_img);
        }
        /// <summary>
        /// Adds one army's div: name, optional general, a ul of units with category headers, a
        /// final points item when enabled and positive, and the army notes with one paragraph per
        /// line.
        /// </summary>
        private void SaveArmyList(XElement el_parent, BcArmy army)
        {
            XElement diva = Div("bc_army_list");
            el_parent.Add(diva);
            XMLUtil.AddElementTextValue(diva, ns + "h3", army.Name);
            if (army.General != null)
            {
                XMLUtil.AddElementTextValue(diva, ns + "h4", String.Format("General: {0}", army.General));
            }
            XElement ul = Tag("ul");
            diva.Add(ul);

            string currCategory = null;

            foreach (BcUnit unit in army.Units)
            {
                SaveArmyUnit(ul, unit, ref currCategory);
            }

            if (gameParams.ExportPointValues && army.Points > 0)
            {
                XElement el = Tag("li");
                ul.Add(el);
                el.Add(DivWithText("bc_army_total_points", String.Format("Total: {0} points", army.Points)));
            }
            if (army.Notes.IsReadable && gameParams.ExportArmyNotes)
            {
                diva.Add(DivWithTextAddLineBreaks("bc_unit_desc", army.Notes.ToString()));
            }
        }
        /// <summary>
        /// Adds one unit as an li under el_parent, preceded by a category li with an h5 when the
        /// category changes. The title div holds the label and display name as separate spans;
        /// specials, description, notes and points follow as optional divs. Specials read "+ a, b":
        /// the first gets the "+ " prefix, later ones a comma.
        /// </summary>
        private void SaveArmyUnit(XElement el_parent, BcUnit unit, ref string lastCategory)
        {
            if (lastCategory != unit.Category && unit.Category != null)
            {
                lastCategory = unit.Category;
                XElement li = Tag( "li");
                el_parent.Add(li);

                XMLUtil.AddElementTextValue(li, ns + "h5", lastCategory);
            }

            XElement elu = Tag("li");
            el_parent.Add(elu);
            XElement el_div = Div("bc_unit_title");
            elu.Add(el_div);
            XElement el_label = Tag("span", "bc_unit_label");
            el_label.Add(unit.IndexedLabel);
            el_div.Add(el_label);
            XElement el = Tag("span", "bc_unit_title_text");
            el.Add(unit.NumberOfDisplayName);
            el_div.Add(el);

            // specials
            if (unit.Specials.Count > 0)
            {
                StringBuilder specialsBuilder = new StringBuilder();
                foreach (BcSpecialModel spm in unit.Specials)
                {
                    if (specialsBuilder.Length > 0)
                        specialsBuilder.Append( ", ");
                    else
                        specialsBuilder.Append("+ ");

                    specialsBuilder.Append(spm.Name);
                }
                elu.Add(DivWithText("bc_unit_specials", specialsBuilder.ToString()));
            }

            // unit description
            if (unit.Description != null && unit.Description.Length > 0 && gameParams.ExportUnitDesc)
            {
                elu.Add(DivWithText("bc_unit_desc", unit.Description));
            }

            // notes
            if (unit.Notes.IsReadable && gameParams.ExportArmyNotes)
            {
                elu.Add(DivWithTextAddLineBreaks("bc_unit_desc", unit.Notes.ToString()));
            }

            // points
            if (gameParams.ExportPointValues && unit.Points > 0)
            {
                elu.Add(DivWithText("bc_unit_points", unit.PointsLabel));
            }
        }
        /// <summary>
        /// Adds one bc_turn div for the active round inside a shared bc_turns div, created on the
        /// first turn so all turns sit after the intro. When an extra map exists, the normal map
        /// image is wrapped in a link opening the extra image in a new window; otherwise the image
        /// stands alone. The img width and height come from the size recorded when that image was
        /// rendered.
        /// </summary>
        private void SaveTurn()
        {
            // all the turns div:
            if (el_turns == null)
            {
                el_turns = Div("bc_turns");
                el_DivGame.Add(el_turns);
            }

            // a div per turn
            XElement el_div = Div("bc_turn");
            el_turns.Add(el_div);

            int rnd = gameParams.Game.ActiveRound;

            // turn description
            XMLUtil.AddElementTextValue(el_div, ns + "h2", gameParams.Game.RoundTitle(rnd, true));

            // maybe two maps with anchors through to image
            XElement el_map1 = null;
            if (exportTurnImages[rnd].MapEx != null)
            {
                // need to wrap in an anchor
                el_map1 = Tag("a", "bc_map");
                el_map1.Add(new XAttribute("href", exportTurnImages[rnd].MapEx));
                el_map1.Add(new XAttribute("target", "_blank"));
                el_div.Add(el_map1);
            }
            if (exportTurnImages[rnd].Map != null)
            {
                XElement el_map2 = Tag("img", "bc_map");
                el_map2.Add(new XAttribute("src", exportTurnImages[rnd].Map));
                el_map2.Add(new XAttribute("width", XMLUtil.XMLString(exportTurnImages[rnd].MapDimWide)));
                el_map2.Add(new XAttribute("height", XMLUtil.XMLString(exportTurnImages[rnd].MapDimLength)));
                if (el_map1 != null)
                {
                    el_map1.Add(el_map2);
                }
                else
                {
                    el_div.Add(el_map2);
                }
            }

            // maybe text reports
            this.AddTextReports(el_div, gameParams.Game.ActiveState);
        }
        /// <summary>
        /// Adds the report, notes and log texts of a game state, each gated by its own export flag
        /// and only when the state reports any text.
        /// </summary>
        private void AddTextReports( XElement el, BcGameState gs)
        {
            if (gs.HasText)
            {
                if (gameParams.ExportTextReport)
                {
                    this.AddTextReportElements("bc_text_report", el, gs.TextReport);
                }
                if (gameParams.ExportTextNotes)
                {
                    AddTextReportElements("bc_text_notes", el, gs.TextNotes);
                }
                if (gameParams.ExportTextLog)
                {
                    AddTextReportElements("bc_text_log", el, gs.TextLog);
                }
            }
        }
        /// <summary>
        /// Splits text into paragraphs at runs of '\n' and adds them under a new div of the given
        /// class. Each paragraph's class depends on the newlines that follow it: two or more give
        /// bc_para_gap. Example: a, two newlines, b, one newline, c yields a as bc_para_gap, b as
        /// bc_para and c as bc_para. Null or empty text adds nothing, not even the div.
        /// </summary>
        private void AddTextReportElements(string divClass, XElement el, string text)
        {
            if (text == null || text.Length == 0)
                return;

            XElement el_div = Div(divClass);
            el.Add(el_div);

            // iterate over the text, turning into blank lines as required
            StringBuilder sb = new StringBuilder();
            int numPrevNewLines = 0;

            foreach (char c in text)
            {
                // '\r' is skipped below, so a CRLF pair counts as a single newline.
                if (c == '\n')
                {
                    numPrevNewLines++;
                    continue;
                }

                // ignore line feed - would only get if reading text lines from file,
                // not set explicitly in text:
                if (c == '\r')
                    continue;

                // if another character is read but prev line sequence is length 0, then need to step through to process the string
                if (numPrevNewLines > 0)
                {
                    AddTextBlock(el_div, numPrevNewLines, sb.ToString());
                    sb = new StringBuilder();
                    numPrevNewLines = 0;
                }
                sb.Append(c);
            }

            // add final block if any
            AddTextBlock(el_div, numPrevNewLines, sb.ToString());
        }
        /// <summary>
        /// Empty blocks, such as the one before leading newlines, are dropped, so no empty
        /// paragraph is written.
        /// </summary>
        private void AddTextBlock(XElement el, int numNewLines, string text)
        {
            if (text == null || text.Length == 0)
                return;

            XElement el_para = Tag("P", (numNewLines >= 2) ? "bc_para_gap" : "bc_para");
            el_para.Add(text);
            el.Add(el_para);
        }
        /// <summary>
        /// Text-report counterpart of AddTextReports, using the same flags.
        /// </summary>
        private void AddTextReports_Text(BcGameState gs)
        {
            if (gs.HasText)
            {
                if (gameParams.ExportTextReport)
                {
                    this.AddTextReportElements_Text(gs.TextReport);
                }
                if (gameParams.ExportTextNotes)
                {
                    AddTextReportElements_Text( gs.TextNotes);
                }
                if (gameParams.ExportTextLog)
                {
                    AddTextReportElements_Text(gs.TextLog);
                }
            }
        }
        /// <summary>
        /// Each non-empty text starts after one blank line.
        /// </summary>
        private void AddTextReportElements_Text(string text)
        {
            if (text == null || text.Length == 0)
                return;

            TextBlankLines(1);
            AddTextBlock_Text(text);
        }
        /// <summary>
        /// Writes text line by line at the current indent and markup, so under a bullet every line
        /// gets its own marker. A run of n newlines ends the current line and adds n-1 blank lines:
        /// a, two newlines, b gives "a", a blank line, "b". Trailing newlines become blank lines
        /// after the last line, and leading ones produce an empty first line. '\r' is ignored.
        /// </summary>
        private void AddTextBlock_Text(string text)
        {
            if (text == null || text.Length == 0)
                return;

            // iterate over the text, turning into blank lines as required
            StringBuilder sb = new StringBuilder();
            int numPrevNewLines = 0;

            foreach (char c in text)
            {
                if (c == '\n')
                {
                    numPrevNewLines++;
                    continue;
                }

                // ignore line feed - would only get if reading text lines from file,
                // not set explicitly in text:
                if (c == '\r')
                    continue;

                // if another character is read but prev line sequence is length 0, then need to step through to process the string
                if (numPrevNewLines > 0)
                {
                    this.TextLine(sb.ToString());
                    numPrevNewLines--;
                    this.TextBlankLines(numPrevNewLines);
                    sb = new StringBuilder();
                    numPrevNewLines = 0;
                }
                sb.Append(c);
            }

            // add final block if any
            this.TextLine(sb.ToString());
            this.TextBlankLines(numPrevNewLines);
        }

        /// <summary>
        ///  encode a single div
        /// </summary>
        private XElement Tag(string tagName)
        {
            return Tag(tagName, null);
        }
        /// <summary>
        /// Creates an element in the XHTML namespace, adding a class attribute only when className
        /// is non-null; the other element helpers build on this.
        /// </summary>
        private XElement Tag(string tagName, string className)
        {
            XElement el = new XElement(ns + tagName);
            if (className != null)
            {
                el.Add(new XAttribute("class", className));
            }

            return el;
        }
        private XElement Div(string className)
        {
            return Tag("div", className);
        }
        /// <summary>
        /// Content is added as text, so XML special characters are escaped when the document is
        /// saved.
        /// </summary>
        private XElement DivWithText(string className, string content)
        {
            XElement el = Tag("div", className);
            el.Add(content);
            return el;
        }
        /// <summary>
        /// hard breaks within the text with new div's for each line.
        /// problem is that it seems the browser wants to collapse the div's into one contiguous string
        /// </summary>
        private XElement DivWithTextAddLineBreaks(string className, string content)
        {
            XElement el = Tag("div", className);

            // Each match of .*$ in multiline mode becomes its own p; '.' stops at '\n', and
            // zero-length matches at line ends also produce empty p elements, e.g. "a\nb" gives a,
            // empty, b, empty.
            MatchCollection mc = Regex.Matches(content, ".*$", RegexOptions.Multiline);
            foreach (Match m in mc)
            {
                XElement el_p = Tag("p");
                el_p.Add(new XText(m.Value));
                el.Add(el_p);
            }

            return el;
        }
        #endregion

        #region Image processing

        /// <summary>
        /// Redraws the captured sections, in capture order, at their grid positions onto one
        /// DrawingVisual, then renders it at the requested size and DPI. Sections are laid out in
        /// 96-dpi units and the visual is scaled by 96/dpi, so each section pixel lands on one
        /// output pixel: at 300 dpi the scale is 0.32 and a 1000-unit section covers 320 units,
        /// which at 300 dpi is 1000 pixels. Parts of the last column or row that run past
        /// bitmapWidth or bitmapHeight fall outside the fixed-size target and are not kept.
        /// </summary>
        public BitmapSource MergeImageSectionsToBitmap(int bitmapWidth, int bitmapHeight, double dpi)
        {
            // note DrawingVisual gets treated as a 96 dpi object
            const double sourceDpi = 96;

            // target dpi and ratio of target dpi to source dpi
            // e.g. target 300, source 96.  Ratio = 300/96=3.125 i.e. enlarge by factor 3.125
            // 1/ ratio = .32
            double ratio_dpi = dpi / sourceDpi;
            double inv_dpi = 1.0 / ratio_dpi;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext cxt = drawingVisual.RenderOpen())
            {
                int offsetX = 0;
                int offsetY = 0;

                for (int i = 0; i < imageSectionRenderedList.Count; i++)
                {
                    ImageBrush imageBrush = new ImageBrush(imageSectionRenderedList[i]);
                    cxt.DrawRectangle(imageBrush, null,
                       new Rect(new System.Windows.Point(offsetX, offsetY), 
                           new System.Windows.Size(imageSectionWidth, imageSectionHeight)));

                    imageBrush = null;
                    // Clearing the slot drops the list's reference to each section once it has
                    // been drawn.
                    imageSectionRenderedList[i] = null;
                    offsetX += imageSectionWidth;
                    if (offsetX >= current_MapDimWide)
                    {
                        offsetX = 0;
                        offsetY += imageSectionHeight;
                    }
                }
            }

            // for dpi other than 96
            if (inv_dpi != 1.0)
            {
                drawingVisual.Transform = new ScaleTransform(inv_dpi, inv_dpi);
            }

            // clean up
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // and again to return the final concatenation
            RenderTargetBitmap resizedImage = new RenderTargetBitmap(bitmapWidth, bitmapHeight, dpi, dpi, PixelFormats.Pbgra32);
            resizedImage.Render(drawingVisual);

            return resizedImage;
        }
        /// <summary>
        /// render a visual to a bitmap
        /// </summary>
        public BitmapSource RenderVisualToBitmap(int bitmapWidth, int bitmapHeight, double dpi, FrameworkElement vis)
        {
            // Renders a visual to a bitmap of the given pixel size and DPI. At 96 dpi with a
            // matching width the element is rendered directly. Otherwise a VisualBrush paints the
            // whole element into a bitmap-sized rectangle, stretching it to fill, and the 96/dpi
            // scale keeps the output at bitmapWidth by bitmapHeight pixels.
            double sourceDpi = 96;

            // ratio of target dpi to source dpi
            // e.g. target 300, source 96.  Ratio = 300/96=3.125 i.e. enlarge by factor 3.125
            // 1/ ratio = .32
            double ratio_dpi = dpi / sourceDpi;
            double inv_dpi = 1.0 / ratio_dpi;

            RenderTargetBitmap resizedImage;

            // use the quick, simple version
            if (dpi == 96 && bitmapWidth == vis.Width)
            {
                resizedImage = new RenderTargetBitmap(bitmapWidth, bitmapHeight, dpi, dpi, PixelFormats.Pbgra32);
                resizedImage.Render(vis);
            }
            // long winded approach to make sure include the full object
            else
            {
                DrawingVisual drawingvisual = new DrawingVisual();
                using (DrawingContext dc = drawingvisual.RenderOpen())
                {
                    VisualBrush vb = new VisualBrush(vis);
                    dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), new System.Windows.Size(bitmapWidth, bitmapHeight)));
                }

                // for dpi other than 96
                if (inv_dpi != 1.0)
                {
                    drawingvisual.Transform = new ScaleTransform(inv_dpi, inv_dpi);
                }

                resizedImage = new RenderTargetBitmap(bitmapWidth, bitmapHeight, dpi, dpi, PixelFormats.Pbgra32);
                resizedImage.Render(drawingvisual);
            }

            return resizedImage;
        }

        /// <summary>
        /// Save the image - the encoder is chosen by the file extension,
        /// the source is pushed to the encoder via the frames and then saved to the stream.
        /// </summary>
        private void SaveBitmapFile(BitmapSource bs, string path, string extension)
        {
            // Chooses the encoder from the extension, matched exactly: .gif, .png and .tiff get
            // their own encoders, and every other extension, .jpg included, is written as JPEG at
            // JpgQuality. File.Create replaces an existing file. Errors are logged and rethrown as
            // a plain Exception.
            try
            {
                // check for gif and png and adjust accordingly
                BitmapEncoder encoder;
                if (extension == ".gif")
                {
                    encoder = new GifBitmapEncoder();
                }
                else if (extension == ".png")
                {
                    encoder = new PngBitmapEncoder();
                }
                else if (extension == ".tiff")
                {
                    encoder = new TiffBitmapEncoder();
                }
                else
                {
                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                    jpgEncoder.QualityLevel = gameParams.JpgQuality;
                    encoder = jpgEncoder;
                }

                encoder.Frames.Add(BitmapFrame.Create(bs));

                // Write the new file to disk
                using (Stream stmBitmap = File.Create(path))
                {
                    // This is the important bit, push to stream and commit:
                    encoder.Save(stmBitmap);
                }
            }
            catch (Exception ex)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, ex, "Error occured creating map image");
                throw new Exception("Error occured creating map image");
            }
        }
        #endregion
 
        #region Enums

        /// <summary>
        /// States run by DoExportWork; each operation returns the next one to run.
        /// </summary>
        enum eFSAState
        {
            Start,
            Header,
            CreateImage,
            ImageSection,
            CompleteImage,
            Turn,
            ImageOnly,
            Save,
            CleanUp,
            Complete
        }
        /// <summary>
        /// Stages of an export, in the order NextPhase steps through them.
        /// </summary>
        enum eFSAPhase
        {
            Init,       // not much here yet
            OneImageOnly,
            FirstImageSet,
            SecondImageSet,
            ReportFile,
            Complete
        }
        /// <summary>
        /// Whole renders the map in one pass; Section captures a grid of zoom-box views and merges
        /// them.
        /// </summary>
        enum eImageMode
        {
            Section,
            Whole
        }
        /// <summary>
        /// Markup kinds kept on the text stack: ul, indent, bullet and bullet_plus add two spaces
        /// of indent, the two bullets also add a marker, and h1 to h3 pick the heading style.
        /// </summary>
        enum eTextMarkUp
        {
            none,
            h1,
            h2,
            h3,
            ul,
            li,
            indent,
            bullet,
            bullet_plus
        }
        #endregion
    }
}
