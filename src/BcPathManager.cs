/*
 * Works out, once per process, where the user's files live and which shared application-data
 * folders hold the product folder. The constructor runs through the static instance field. It
 * looks for PRODSUBDIR under the user's Personal folder and creates it if it is absent, then
 * creates each named sub-folder beneath it. If the base folder can't be created, every user path
 * falls back to the Personal folder itself. It also collects the product folder under three
 * application-data roots, but only where that folder already exists. Static helpers compare
 * version strings with the running assembly, show an .xml open dialog, list files by extension,
 * and copy shipped files into the user's folders without overwriting them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace lanbevo
{
    public class BcPathManager
    {
        public static String BCWEBADDRESS = "http://www.wargame-recorder.example/";
        public static String BCPROGNAME = "Battle Chronicler";
        /// <summary>
        /// Folder name that is combined with both the Personal folder and each application-data
        /// root.
        /// </summary>
        public static String PRODSUBDIR = "Battle Chronicler";
        /// <summary>
        /// These sub-folder names are read by the constructor, so changing them after Instance is
        /// first built doesn't move any folder.
        /// </summary>
        public static String GAMESDIR = "games";
        public static String EXPORTDIR = "exports";
        public static String COMPONENTDIR = "components";
        public static String LOGSDIR = "logs";
        public static String CONFDIR = "conf";
        public static String GAMEPLAYDIR = "gameplay";
        public static String ReadMeFileName = "readme.txt";
		#region public properties
        /// <summary>
        /// the user's base directory for reading and writing files
        /// </summary>
        private String userDocs;
        /// <summary>
        /// Either the product folder under Personal or, if that could not be created, Personal
        /// itself.
        /// </summary>
        public String UserDocs
        {
            get { return (userDocs); }
        }
        /// <summary>
        /// the user's base directory for exports
        /// </summary>
        private String userExportDir;
        public String UserExportDir
        {
            get { return (userExportDir); }
        }
        /// <summary>
        /// the user's base directory for game files
        /// </summary>
        private String userGamesDir;
        public String UserGamesDir
        {
            get { return (userGamesDir); }
        }
        /// <summary>
        /// the user's base directory for game components
        /// </summary>
        private String userComponentsDir;
        public String UserComponentsDir
        {
            get { return (userComponentsDir); }
        }
        /// <summary>
        /// the user's base directory  game play files and only used from the help files
        /// </summary>
        private String userGamePlay;
        public String UserGamePlay
        {
            get { return (userGamePlay); }
        }
        /// <summary>
        /// the user's logs directory
        /// </summary>
        private String userLogsDir;
        public String UserLogsDir
        {
            get { return (userLogsDir); }
        }
        /// <summary>
        /// the user's configuration directory
        /// </summary>
        private String userConfDir;
        public String UserConfDir
        {
            get { return (userConfDir); }
        }
        /// <summary>
        /// list of directories containing this applications base directory
        /// </summary>
        private List<String> appLocations;
        /// <summary>
        /// Holds roots in the order CommonApplicationData, ApplicationData, LocalApplicationData,
        /// each with PRODSUBDIR appended, and only those that exist, without exact duplicates.
        /// </summary>
        public List<String> AppLocations 
        {
            get { return (appLocations); }
        }
        // singleton instance (also forces creation of static things)
        static public BcPathManager Instance
        {
            // The constructor runs once, through the static readonly field at the end of the
            // class.
            get { return instance; }
        }
        static public void Init()
        {
        }
        private BcPathManager()
        {
            try
            {
                bool isOk = true;
                appLocations = new List<String>();
                // find user path
                if (!LocationProd(Environment.GetFolderPath(Environment.SpecialFolder.Personal), out userDocs))
                    if(!CreatePath(userDocs))
                    {
                        isOk = false;
                        userDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                // Each MakeProdSubDir call falls back to userDocs on its own when it fails, and
                // its result is ignored, so one failing sub-folder doesn't affect the others.
                if (isOk)
                {
                    // create games directory path
                    MakeProdSubDir(out userGamesDir, userDocs, GAMESDIR);
                    MakeProdSubDir(out userExportDir, userDocs, EXPORTDIR);
                    MakeProdSubDir(out userComponentsDir, userDocs, COMPONENTDIR);
                    MakeProdSubDir(out userLogsDir, userDocs, LOGSDIR);
                    MakeProdSubDir(out userConfDir, userDocs, CONFDIR);
                    MakeProdSubDir(out userGamePlay, userDocs, GAMEPLAYDIR);
                }
                else
                {
                    // All six paths share the Personal folder, so games, exports, logs and
                    // configuration files mix there.
                    userGamesDir = userDocs;
                    userExportDir = userDocs;
                    userComponentsDir = userDocs;
                    userLogsDir = userDocs;
                    userConfDir = userDocs;
                    userGamePlay = userDocs;
                }

                // add location of the application
                AddAppLocation(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                AddAppLocation(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                AddAppLocation(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }
            catch (Exception e)
            {
                // Paths not yet assigned when an exception occurs stay null, which is why
                // OpenDialog checks UserGamesDir for null.
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }
        }
        /// <summary>
        /// Combines basePath with sub and creates the folder if it is missing. For example, base
        /// D:\Docs\Prod and "logs" give D:\Docs\Prod\logs. The out value must be set on every path,
        /// so the catch sets it to basePath and returns false.
        /// </summary>
        private bool MakeProdSubDir(out String pathSub, String basePath, string sub)
        {
            bool result = true;
            try
            {
                pathSub = Path.Combine(basePath, sub);
                DirectoryInfo dInf = new DirectoryInfo(pathSub);
                if (!dInf.Exists)
                    dInf.Create();
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
                result = false;
                pathSub = basePath;
            }
            return result;
        }
        private bool CreatePath(string p)
        {
            bool result = true;
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists, so it only fails on real errors.
                Directory.CreateDirectory(p);
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
                result = false;
            }
            return result;
        }
		#endregion public properties

        #region public utilities
        public static string ProgramVersion()
        {
            return (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }
        public static bool IsNewVersion(String value)
        {
            bool result = false;
            try
            {
                Version nv = new Version(value);
                if (nv > System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)
                    result = true;
            }
            catch
            {
                result = true;
            }
            return result;
        }
        public static bool IsOldVersion(String value)
        {
            bool result = false;
            try
            {
                Version ov = new Version(value);
                if (ov < System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)
                    result = true;
            }
            catch
            {
                result = true;
            }
            return result;
        }
		#region file open utilities
        /// <param name="path">starting path for the dialog, falls back to default. returns the value selected</param>
        /// <returns>true a file was selected</returns>
        public static bool OpenDialog(ref String path)
        {
            // This is the Microsoft.Win32 dialog, whose ShowDialog returns a nullable bool, hence
            // the comparison with true below.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Preselects the caller's file; a null path leaves the file name empty.
            if (path != null)
                openFileDialog.FileName = path;
            openFileDialog.DefaultExt = ".xml";
            openFileDialog.Filter = "Battle Chronicle Files (.xml)|*.xml";
            openFileDialog.CheckFileExists = true;
            // The games folder is the starting folder; a null path, left by a failed constructor,
            // keeps the dialog's default.
            if (Instance.UserGamesDir != null)
                openFileDialog.InitialDirectory = Instance.UserGamesDir;

            // Show open file dialog box 
            bool? result = openFileDialog.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                // path is replaced only when the user confirms, so a cancel leaves the caller's
                // value unchanged and returns false.
                path = openFileDialog.FileName;
                return (true);
            }
            return (false);
        }
		#endregion file open utilities

        #region file path utilities
        /// <summary>
        /// Drops the extension and passes the name through BcCommonUtils.CleanPathString. With
        /// stripPath true, C:\g\raid.xml gives the cleaned "raid"; with false, it is rejoined to
        /// its folder as C:\g\raid.
        /// </summary>
        static public string GetBaseFileName(string filepath, bool stripPath)
        {
            string name = Path.GetFileNameWithoutExtension(filepath);
            name = BcCommonUtils.CleanPathString(name);
            if (stripPath)
                return (name);
            string path = Path.GetDirectoryName(filepath);
            path = Path.Combine(path, name);
            return (path);
        }
        /// <summary>
        /// Convenience form that discards the success flag, so a failure just yields whatever files
        /// were collected before it.
        /// </summary>
        static public List<String> ListFilesInLocations(String location, bool searchSubDirs, String filter, bool stripBasePath)
        {
            List<String> files = new List<string>();
            ListFilesInLocations(location, ref files, searchSubDirs, filter, stripBasePath);
            return (files);
        }
        static public bool ListFilesInLocations(String location, ref List<String> fileList, bool searchSubDirs, String filter, bool stripBasePath)
        {
            bool result = true;
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(location);
                FileInfo[] fileInfoList = dirInfo.GetFiles();
                String fname;
                foreach (FileInfo fInfo in fileInfoList)
                {
                    // FileInfo.Extension includes the dot, so filter must be given as ".xml"; the
                    // comparison ignores case, and a null filter accepts every file.
                    if (filter == null || String.Compare(fInfo.Extension, filter, true) == 0)
                    {
                        fname = fInfo.FullName;
                        if (stripBasePath)
                            fname = BcCommonUtils.RemoveBasePath(fname, location);
                        fileList.Add(fname);
                    }
                }
                if (searchSubDirs)
                {
                    DirectoryInfo[] subDirInfos = dirInfo.GetDirectories();
                    foreach (DirectoryInfo subDirInf in subDirInfos)
                    {
                        // the subfolder's files are stripped of this base path, not their own
                        int first = fileList.Count;
                        // The recursion always asks for full paths, so the loop below can strip
                        // this level's location from exactly the entries added since first.
                        if (!BcPathManager.ListFilesInLocations(subDirInf.FullName, ref fileList, searchSubDirs, filter, false))
                            result = false;
                        // The loop stops at once when stripBasePath is false, leaving the full
                        // paths.
                        for (int i = first; stripBasePath && i < fileList.Count; i++)
                            fileList[i] = BcCommonUtils.RemoveBasePath(fileList[i], location);
                    }
                }
            }
            catch(Exception e)
            {
                // Entries added before the exception stay in fileList. The error is logged at Info
                // level, and only the returned flag reports it.
                result = false;
                BcLogger.Instance.Log(BcLogger.LogEntryType.Info, e);
            }
            return (result);
        }
		#endregion file path utilities
        /// <summary>
        /// Copies each file shipped beside the program to its place in the user's folders, unless
        /// a file of that name is already there, so the user's own edits are kept.
        /// </summary>
        public void PlaceShippedFiles(String programDir)
        {
            // The relative path keeps its sub-folder on the source side only, so
            // programDir\conf\battchronstdconf.xml lands directly in userConfDir. Each file is
            // handled on its own, so one failure doesn't stop the rest.
            PlaceShippedFile(programDir, ReadMeFileName, userDocs);
            PlaceShippedFile(programDir, Path.Combine(EXPORTDIR, "lanbevo.css"), userExportDir);
            PlaceShippedFile(programDir, Path.Combine(CONFDIR, "battchronstdconf.xml"), userConfDir);
        }
        #endregion public utilities

        #region private utilities
        /// <summary>
        /// combines the path with the product sub directory and checks that it exists
        /// </summary>
        private bool LocationProd(String p, out String loc)
        {
            // loc is always assigned, whether or not the folder exists; the result only reports
            // existence.
            loc = Path.Combine(p, BcPathManager.PRODSUBDIR);
            DirectoryInfo d = new DirectoryInfo(loc);
            return (d.Exists);
        }
        /// <summary>
        /// return the full path standardized
        /// </summary>
        private String LocationStandardized(String p)
        {
            // Returns null when the product folder is absent under p, so AddAppLocation skips that
            // root.
            String location;
            if (!LocationProd(p, out location))
                return (null);
            return (location);
        }
        /// <summary>
        /// Returns the added path, or null when the root has no product folder or the path is
        /// already listed. The duplicate check is an exact, case-sensitive string match.
        /// </summary>
        private String AddAppLocation(String p)
        {
            p = LocationStandardized(p);
            if (p == null || p.Length == 0)
                return (null);
            foreach (String s in appLocations)
                if (s == p)
                    return (null);
            appLocations.Add(p);
            return (p);
        }
        private void PlaceShippedFile(String programDir, String relativePath, String destDir)
        {
            try
            {
                String destPath = Path.Combine(destDir, Path.GetFileName(relativePath));
                // An existing file is kept, and Copy with overwrite false adds a second guard
                // against replacing it.
                if (!File.Exists(destPath))
                    File.Copy(Path.Combine(programDir, relativePath), destPath, false);
            }
            catch (Exception e)
            {
                // A missing source or a failed copy is logged with its relative path, and the
                // method returns without throwing.
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e, "Error placing shipped file: '" + relativePath + "'");
            }
        }
		#endregion private utilities
        /// <summary>
        /// Static fields are initialized in textual order, so placing this last means PRODSUBDIR
        /// and the sub-folder names are already set when the constructor reads them. Moved above
        /// them, the constructor would combine paths with null names.
        /// </summary>
        private static readonly BcPathManager instance = new BcPathManager();
    }
}
