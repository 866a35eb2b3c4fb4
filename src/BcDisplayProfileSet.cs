/*
 * Holds one display profile for each zoom level, including Print, plus the zoom thresholds and the
 * global options. Each profile keeps a reference back to this set, so it reads the arrow hiding,
 * the label mode, the unit/model override and the external label size live whenever it is asked.
 * The constructor fills in built-in defaults first and then overlays them with values from the ini
 * file. ZoomLevelFromZoom turns a zoom percent into the level whose profile should be used.
 * SaveSettingsIni writes only the thresholds, the label height and the two shadow values; the
 * override, label mode and arrow flag are not written to the ini.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace lanbevo
{
    /// <summary>
    /// One display profile per zoom level, the zoom thresholds between the levels and the global
    /// display options. The thresholds, the external label size and the shadow effects are kept in
    /// an ini file in the user's configuration folder, read back when a set is created.
    /// </summary>
    public class BcDisplayProfileSet
    {
        /// <summary>
        /// Preset external label heights in table points; at 96 points to the inch, Medium (24) is
        /// a quarter inch and Largest (48) is half an inch.
        /// </summary>
        public const double LABELSIZE_Largest = 48;
        public const double LABELSIZE_Larger = 36;
        public const double LABELSIZE_Medium = 24;
        public const double LABELSIZE_Smaller = 18;
        public const double LABELSIZE_Smallest = 12;
        /// <summary>
        /// Factor for each Bigger or Smaller step, so stepping does not land on the presets: from
        /// 24 one step up gives 30 and a second 37.5, while one step down gives 19.2.
        /// </summary>
        const double LABELSIZE_STEP = 1.25;

        const string SETTINGSINIFILE = "battchrondisplay.ini";
        /// <summary>
        /// Written as the first line of the file; on load it has no '=' and is skipped, and the
        /// loader never checks which section a key is in.
        /// </summary>
        const string INISECTION = "[DisplayProfile]";
        /// <summary>
        /// Each threshold is saved as this prefix plus the level name, e.g. "ZoomThresh_Mid=15".
        /// </summary>
        const string INIZOOMTHRESHOLD = "ZoomThresh_";
        const string INIEXTERNALLABELFONTHEIGHT = "ExternalLabelFontHeight";
        const string INISHADOWEFFECTMODEL = "ShadowEffect_Model";
        const string INISHADOWEFFECTTERRAIN = "ShadowEffect_Terrain";

        /// <summary>
        /// the levels chosen by zoom, nearest last; Print is only chosen for exports
        /// </summary>
        static readonly BcDisplayProfile.eZoomLevel[] zoomedLevels = {
            BcDisplayProfile.eZoomLevel.VeryFar, BcDisplayProfile.eZoomLevel.Far, BcDisplayProfile.eZoomLevel.Mid,
            BcDisplayProfile.eZoomLevel.Near, BcDisplayProfile.eZoomLevel.UpClose };

        /// <summary>
        /// Filled with all six levels in the constructor, so Profile finds an entry for every
        /// defined level.
        /// </summary>
        private Dictionary<BcDisplayProfile.eZoomLevel, BcDisplayProfile> profiles;
        /// <summary>
        /// Holds the zoom percent at which each level starts; only the five zoomed levels get a
        /// default, and Print has none.
        /// </summary>
        private Dictionary<BcDisplayProfile.eZoomLevel, double> zoomLevelThresholds;
        private BcDisplayProfile.eUnitModelCombo overRideUnitModelCombo = BcDisplayProfile.eUnitModelCombo.Whatever;
        /// <summary>
        /// By default external labels show only in the deployment round; see
        /// BcDisplayProfile.OutsideLabelOnTurn.
        /// </summary>
        private BcDisplayProfile.eShowExternalLabel showExternalLabel = BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly;
        private bool hideAllMovementArrows;
        private double externalLabelFontHeight = LABELSIZE_Medium;
        /// <summary>
        /// Shadow strength on the 0..100 scale, starting halfway.
        /// </summary>
        private double shadowEffect_Model = 50;
        private double shadowEffect_Terrain = 50;

        public BcDisplayProfileSet()
        {
            // Shorthand for the block-only view that the far levels use for both formations.
            BcDisplayProfile.eUnitModelCombo unitOnly = BcDisplayProfile.eUnitModelCombo.UnitOnly;
            profiles = new Dictionary<BcDisplayProfile.eZoomLevel, BcDisplayProfile>();
            // far: blocks only, with thick borders and big labels; nearer, the models and their labels
            profiles[BcDisplayProfile.eZoomLevel.VeryFar] = new BcDisplayProfile(this,
                drawUnitLabel: false, drawUnitOutsideLabel: false, drawUnitDecoration: false, drawUnitMoveArrow: false,
                drawModelLabel: false, drawModelOutsideLabel: false, drawSpecialModelLabel: false, drawSpecialModelOutsideLabel: false,
                drawModelDecorationTight: false, drawModelDecorationLoose: false,
                unitBorderWidth: 20, modelBorderWidth: 6, labelFontHeight: 60, externalLabelScale: 3,
                tightUnitModelCombo: unitOnly, looseUnitModelCombo: unitOnly);
            profiles[BcDisplayProfile.eZoomLevel.Far] = new BcDisplayProfile(this,
                drawUnitLabel: true, drawUnitOutsideLabel: true, drawUnitDecoration: false, drawUnitMoveArrow: true,
                drawModelLabel: false, drawModelOutsideLabel: false, drawSpecialModelLabel: false, drawSpecialModelOutsideLabel: false,
                drawModelDecorationTight: false, drawModelDecorationLoose: false,
                unitBorderWidth: 15, modelBorderWidth: 5, labelFontHeight: 48, externalLabelScale: 2,
                tightUnitModelCombo: unitOnly, looseUnitModelCombo: unitOnly);
            // Mid is the first level where loose units show their models, free of the block, and
            // where special models get labels.
            profiles[BcDisplayProfile.eZoomLevel.Mid] = new BcDisplayProfile(this,
                drawUnitLabel: true, drawUnitOutsideLabel: true, drawUnitDecoration: true, drawUnitMoveArrow: true,
                drawModelLabel: false, drawModelOutsideLabel: false, drawSpecialModelLabel: true, drawSpecialModelOutsideLabel: false,
                drawModelDecorationTight: false, drawModelDecorationLoose: false,
                unitBorderWidth: 10, modelBorderWidth: 4, labelFontHeight: 36, externalLabelScale: 1.5,
                tightUnitModelCombo: unitOnly, looseUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithFreeModels);
            profiles[BcDisplayProfile.eZoomLevel.Near] = new BcDisplayProfile(this,
                drawUnitLabel: true, drawUnitOutsideLabel: true, drawUnitDecoration: true, drawUnitMoveArrow: true,
                drawModelLabel: true, drawModelOutsideLabel: false, drawSpecialModelLabel: true, drawSpecialModelOutsideLabel: true,
                drawModelDecorationTight: false, drawModelDecorationLoose: true,
                unitBorderWidth: 6, modelBorderWidth: 3, labelFontHeight: 24, externalLabelScale: 1,
                tightUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithModels, looseUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithFreeModels);
            profiles[BcDisplayProfile.eZoomLevel.UpClose] = new BcDisplayProfile(this,
                drawUnitLabel: true, drawUnitOutsideLabel: true, drawUnitDecoration: true, drawUnitMoveArrow: true,
                drawModelLabel: true, drawModelOutsideLabel: true, drawSpecialModelLabel: true, drawSpecialModelOutsideLabel: true,
                drawModelDecorationTight: true, drawModelDecorationLoose: true,
                unitBorderWidth: 4, modelBorderWidth: 2, labelFontHeight: 18, externalLabelScale: 1,
                tightUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithModels, looseUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithFreeModels);
            // Print uses Near's border widths and font size but turns on every label and
            // decoration, like UpClose.
            profiles[BcDisplayProfile.eZoomLevel.Print] = new BcDisplayProfile(this,
                drawUnitLabel: true, drawUnitOutsideLabel: true, drawUnitDecoration: true, drawUnitMoveArrow: true,
                drawModelLabel: true, drawModelOutsideLabel: true, drawSpecialModelLabel: true, drawSpecialModelOutsideLabel: true,
                drawModelDecorationTight: true, drawModelDecorationLoose: true,
                unitBorderWidth: 6, modelBorderWidth: 3, labelFontHeight: 24, externalLabelScale: 1,
                tightUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithModels, looseUnitModelCombo: BcDisplayProfile.eUnitModelCombo.UnitWithFreeModels);

            // The dictionary must exist and hold the defaults before the ini is read, so that keys
            // found in the file overwrite them and missing keys keep them.
            zoomLevelThresholds = new Dictionary<BcDisplayProfile.eZoomLevel, double>();
            setDefaultZoomLevelThresholds();
            LoadSettingsIni();
        }

        public BcDisplayProfile Profile(BcDisplayProfile.eZoomLevel level)
        {
            // Throws KeyNotFoundException for a value outside the six levels filled in above.
            return profiles[level];
        }

        #region zoom level thresholds

        /// <summary>
        /// A level applies from its threshold (zoom percent) up to the next level's threshold;
        /// below every threshold the level is VeryFar.
        /// </summary>
        public BcDisplayProfile.eZoomLevel ZoomLevelFromZoom(double zoom)
        {
            // Scans from UpClose (index 4) down to Far (index 1); VeryFar's own threshold is never
            // tested, because it is the fallback. With the defaults, zoom 20 fails 60 and 30,
            // passes 15 and gives Mid; zoom 5 passes none and gives VeryFar. If the thresholds are
            // out of order, the nearest level that passes wins.
            for (int i = zoomedLevels.Length - 1; i > 0; i--)
            {
                if (zoom >= zoomLevelThresholds[zoomedLevels[i]])
                    return zoomedLevels[i];
            }
            return BcDisplayProfile.eZoomLevel.VeryFar;
        }

        public double getZoomLevelThreshold(BcDisplayProfile.eZoomLevel level)
        {
            return zoomLevelThresholds[level];
        }

        public void setZoomLevelThreshold(BcDisplayProfile.eZoomLevel level, double value)
        {
            // Nothing checks the order or range of the value, and the change is only kept on disk
            // once SaveSettingsIni runs.
            zoomLevelThresholds[level] = value;
        }

        public void setDefaultZoomLevelThresholds()
        {
            // 100% is the table at real size; fitting a 6' by 4' table on a screen gives about 17%
            zoomLevelThresholds[BcDisplayProfile.eZoomLevel.VeryFar] = 0;
            // With these values, the fitted table at about 17% falls in Mid (from 15 up to 30).
            zoomLevelThresholds[BcDisplayProfile.eZoomLevel.Far] = 8;
            zoomLevelThresholds[BcDisplayProfile.eZoomLevel.Mid] = 15;
            zoomLevelThresholds[BcDisplayProfile.eZoomLevel.Near] = 30;
            zoomLevelThresholds[BcDisplayProfile.eZoomLevel.UpClose] = 60;
        }

        public void CopyZoomLevelThresholds(BcDisplayProfileSet source)
        {
            // Copies the five zoomed levels only; the source must have an entry for each of them.
            foreach (BcDisplayProfile.eZoomLevel level in zoomedLevels)
            {
                zoomLevelThresholds[level] = source.zoomLevelThresholds[level];
            }
        }

        #endregion

        #region global display options

        /// <summary>
        /// Whatever means no override: each level's profile then decides.
        /// </summary>
        public BcDisplayProfile.eUnitModelCombo OverRideUnitModelCombo
        {
            // Read by BcDisplayProfile.UnitModelCombo, which ignores it for units that act as a
            // single model.
            get { return overRideUnitModelCombo; }
            set { overRideUnitModelCombo = value; }
        }

        public BcDisplayProfile.eShowExternalLabel ShowExternalLabel
        {
            get { return showExternalLabel; }
            set { showExternalLabel = value; }
        }

        public bool HideAllMovementArrows
        {
            // ANDed with each profile's own arrow flag, so true hides arrows at every level.
            get { return hideAllMovementArrows; }
            set { hideAllMovementArrows = value; }
        }

        /// <summary>
        /// the external label size at the near levels, in table points; see the LABELSIZE_ presets
        /// </summary>
        public double ExternalLabelFontHeight
        {
            get { return externalLabelFontHeight; }
            set { externalLabelFontHeight = value; }
        }

        public void MakeExternalLabelFontHeightBigger()
        {
            // Unbounded: repeated calls keep multiplying the height, e.g. 24, 30, 37.5.
            externalLabelFontHeight = externalLabelFontHeight * LABELSIZE_STEP;
        }

        public void MakeExternalLabelFontHeightSmaller()
        {
            externalLabelFontHeight = externalLabelFontHeight / LABELSIZE_STEP;
        }

        /// <summary>
        /// shadow strength 0..100, 0 meaning no shadow
        /// </summary>
        public double ShadowEffect_Model
        {
            // Not clamped here; any value read from the ini is taken as it is.
            get { return shadowEffect_Model; }
            set { shadowEffect_Model = value; }
        }

        public double ShadowEffect_Terrain
        {
            get { return shadowEffect_Terrain; }
            set { shadowEffect_Terrain = value; }
        }

        #endregion

        #region ini file

        private static string SettingsIniPath()
        {
            // The file lives in the per-user configuration folder given by BcPathManager.
            return Path.Combine(BcPathManager.Instance.UserConfDir, SETTINGSINIFILE);
        }

        public void SaveSettingsIni()
        {
            // Any failure is logged and swallowed, so the values stay in memory but the file may
            // be unchanged.
            try
            {
                List<string> lines = new List<string>();
                lines.Add(INISECTION);
                foreach (BcDisplayProfile.eZoomLevel level in zoomedLevels)
                {
                    // The "g" format writes the enum name and the invariant culture writes '.' as
                    // the decimal point, which matches the parse used on load.
                    lines.Add(INIZOOMTHRESHOLD + level.ToString("g") + "=" + zoomLevelThresholds[level].ToString(CultureInfo.InvariantCulture));
                }
                lines.Add(INIEXTERNALLABELFONTHEIGHT + "=" + externalLabelFontHeight.ToString(CultureInfo.InvariantCulture));
                lines.Add(INISHADOWEFFECTMODEL + "=" + shadowEffect_Model.ToString(CultureInfo.InvariantCulture));
                lines.Add(INISHADOWEFFECTTERRAIN + "=" + shadowEffect_Terrain.ToString(CultureInfo.InvariantCulture));
                // Overwrites the whole file each time.
                File.WriteAllLines(SettingsIniPath(), lines);
            }
            catch (Exception exc)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
            }
        }

        /// <summary>
        /// Keys that are missing or do not read as numbers keep their defaults.
        /// </summary>
        private void LoadSettingsIni()
        {
            try
            {
                string path = SettingsIniPath();
                // With no file, all the defaults set earlier stay.
                if (!File.Exists(path))
                    return;
                foreach (string line in File.ReadAllLines(path))
                {
                    // Splits at the first '=' only; anything after it must read as a single
                    // number.
                    int eq = line.IndexOf('=');
                    if (eq < 0)
                        continue;
                    string key = line.Substring(0, eq).Trim();
                    double value;
                    // Lines whose value is not a number are skipped, so the keys they name keep
                    // their current values.
                    if (!double.TryParse(line.Substring(eq + 1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        continue;
                    BcDisplayProfile.eZoomLevel level;
                    // Keys must match exactly and case-sensitively after trimming; unknown keys
                    // are ignored.
                    if (key == INIEXTERNALLABELFONTHEIGHT)
                        externalLabelFontHeight = value;
                    else if (key == INISHADOWEFFECTMODEL)
                        shadowEffect_Model = value;
                    else if (key == INISHADOWEFFECTTERRAIN)
                        shadowEffect_Terrain = value;
                    else if (key.StartsWith(INIZOOMTHRESHOLD) && Enum.TryParse(key.Substring(INIZOOMTHRESHOLD.Length), out level))
                        zoomLevelThresholds[level] = value;
                }
            }
            catch (Exception exc)
            {
                // If reading fails part way, the keys already applied stay and the rest keep their
                // defaults.
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, exc);
            }
        }

        #endregion
    }
}
