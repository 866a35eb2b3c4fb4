#define PREFERENCES_SHADOW_EFFECT_TERRAIN
#define PREFERENCES_SHADOW_EFFECT_MODEL

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : Window, INotifyPropertyChanged
    {
        private double gridMajor = 12;
        private double gridMinor = 1;
        private MeasurmentUnits.eMeasurmentUnits gridUnits;
        private double snapAngle = 15;
        private double hideMinor = 10;
        private double moveAnimationDuration = 100;
        private double gridWidth = 100;
        private double turnDistance = 12;
        private TableControl.eMouseMoveOperation noKeyMouseMoveOperation = TableControl.eMouseMoveOperation.MoveAndTurn;
        private TableControl.eMouseMoveOperation altKeyMouseMoveOperation = TableControl.eMouseMoveOperation.Turn;
        private TableControl.eMouseMoveOperation ctrlKeyMouseMoveOperation;
        private BcTable.eTone gridTone = BcTable.eTone.Dark;

        private string yourName;
        private string yourURL;
        private string yourLicense;
        private string yourGameSystem;

        private string singleModelName;
        private BcUnit.eFormation formation;
        private double deploymentFormationGap = 1;
        private double maxFormationGap = 2;
        private MeasurmentUnits.eMeasurmentUnits formationGapMeasurmentUnit;
        private BcUnit.eBaseSize baseSize;

        private bool autoLock = true;
        private bool wheelMovesEnabled = true;
        private bool displayWheelMoves = false;

        ObservableCollection<string> gameSystems;
        ObservableCollection<string> licensesHuman;

        private BcDisplayProfileSet workingDisplayProfileSet;


        public event PropertyChangedEventHandler PropertyChanged;

        public string YourName
        {
            get { return (yourName); }
            set { yourName = value; NotifyPropertyChanged(); }
        }

        public string YourURL
        {
            get { return (yourURL); }
            set { yourURL = value; NotifyPropertyChanged(); }
        }

        public string YourLicense
        {
            get
            {
                if (yourLicense == null || yourLicense.Length == 0)
                {
                    yourLicense = BCIPLicense.NO_LICENSE_SPECIFIED;
                }
                return (yourLicense);
            }
            set { yourLicense = value; NotifyPropertyChanged(); }
        }

        public string YourGameSystem
        {
            get
            {
                if (yourGameSystem == null || yourGameSystem.Length == 0)
                {
                    yourGameSystem = BCIPRight.NO_STANDARD_GAME;
                }
                return (yourGameSystem);
            }
            set { yourGameSystem = value; NotifyPropertyChanged(); }
        }

        public double GridMajor
        {
            get { return (gridMajor); }
            set {  gridMajor = value; NotifyPropertyChanged(); }
        }

        public double GridMinor
        {
            get { return (gridMinor); }
            set { gridMinor = value; NotifyPropertyChanged(); }
        }

        public MeasurmentUnits.eMeasurmentUnits GridUnits
        {
            get { return (gridUnits); }
            set { gridUnits = value; NotifyPropertyChanged(); }
        }

        public double HideMinor
        {
            get { return (hideMinor); }
            set { hideMinor = value; NotifyPropertyChanged(); }
        }

        public double SnapAngle
        {
            get { return (snapAngle); }
            set { snapAngle = value; NotifyPropertyChanged(); }
        }

        public double TurnDistance
        {
            get { return (turnDistance); }
            set { turnDistance = value; NotifyPropertyChanged(); }
        }

        public double MoveAnimationDuration
        {
            get { return (moveAnimationDuration); }
            set { moveAnimationDuration = value; NotifyPropertyChanged(); }
        }

        public double GridWidth
        {
            get { return (gridWidth); }
            set { gridWidth = value; NotifyPropertyChanged(); }
        }

        public BcTable.eTone GridTone
        {
            get { return (gridTone); }
            set { gridTone = value; NotifyPropertyChanged(); }
        }

        public TableControl.eMouseMoveOperation NoKeyMouseMoveOperation
        {
            get { return (noKeyMouseMoveOperation); }
            set { noKeyMouseMoveOperation = value; NotifyPropertyChanged(); }
        }

        public TableControl.eMouseMoveOperation AltKeyMouseMoveOperation
        {
            get { return (altKeyMouseMoveOperation); }
            set { altKeyMouseMoveOperation = value; NotifyPropertyChanged(); }
        }

        public TableControl.eMouseMoveOperation CtrlKeyMouseMoveOperation
        {
            get { return (ctrlKeyMouseMoveOperation); }
            set { ctrlKeyMouseMoveOperation = value; NotifyPropertyChanged(); }
        }

        public string SingleModelName
        {
            get { return (singleModelName); }
            set { singleModelName = value; NotifyPropertyChanged(); }
        }

        public BcUnit.eFormation Formation
        {
            get { return (formation); }
            set { formation = value; NotifyPropertyChanged(); }
        }

        public double DeploymentFormationGap
        {
            get { return (deploymentFormationGap); }
            set { deploymentFormationGap = value; NotifyPropertyChanged(); }
        }

        public double MaxFormationGap
        {
            get { return (maxFormationGap); }
            set { maxFormationGap = value; NotifyPropertyChanged(); }
        }

        public MeasurmentUnits.eMeasurmentUnits FormationGapMeasurmentUnit
        {
            get { return (formationGapMeasurmentUnit); }
            set { formationGapMeasurmentUnit = value; NotifyPropertyChanged(); }
        }

        public BcUnit.eBaseSize BaseSize
        {
            get { return (baseSize); }
            set { baseSize = value; NotifyPropertyChanged(); }
        }

        public bool AutoLock
        {
            get { return (autoLock); }
            set { autoLock = value; NotifyPropertyChanged(); }
        }

        public bool WheelMovesEnabled
        {
            get { return (wheelMovesEnabled); }
            set { wheelMovesEnabled = value; NotifyPropertyChanged(); }
        }

        public bool DisplayWheelMoves
        {
            get { return (displayWheelMoves); }
            set { displayWheelMoves = value; NotifyPropertyChanged(); }
        }

        public double ZoomThresh_VeryFar
        {
            get { return( workingDisplayProfileSet.getZoomLevelThreshold( BcDisplayProfile.eZoomLevel.VeryFar ) ); }
            set { workingDisplayProfileSet.setZoomLevelThreshold(BcDisplayProfile.eZoomLevel.VeryFar, value); NotifyPropertyChanged(); }
        }

        public double ZoomThresh_Far
        {
            get { return (workingDisplayProfileSet.getZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Far)); }
            set { workingDisplayProfileSet.setZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Far, value); NotifyPropertyChanged(); }
        }

        public double ZoomThresh_Mid
        {
            get { return (workingDisplayProfileSet.getZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Mid)); }
            set { workingDisplayProfileSet.setZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Mid, value); NotifyPropertyChanged(); }
        }

        public double ZoomThresh_Near
        {
            get { return (workingDisplayProfileSet.getZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Near)); }
            set { workingDisplayProfileSet.setZoomLevelThreshold(BcDisplayProfile.eZoomLevel.Near, value); NotifyPropertyChanged(); }
        }

        public double ZoomThresh_UpClose
        {
            get { return (workingDisplayProfileSet.getZoomLevelThreshold(BcDisplayProfile.eZoomLevel.UpClose)); }
            set { workingDisplayProfileSet.setZoomLevelThreshold(BcDisplayProfile.eZoomLevel.UpClose, value); NotifyPropertyChanged(); }
        }

        public double ZoomThresh_Min
        {
            get { return (0); }
        }

        public double ZoomThresh_Max
        {
            get { return (100); }
        }

#if PREFERENCES_SHADOW_EFFECT_MODEL
        public double ShadowEffect_Model
        {
            get { return(workingDisplayProfileSet.ShadowEffect_Model); }
            set { workingDisplayProfileSet.ShadowEffect_Model = value; NotifyPropertyChanged(); }
        }
#endif
#if PREFERENCES_SHADOW_EFFECT_TERRAIN
        public double ShadowEffect_Terrain
        {
            get { return ( workingDisplayProfileSet.ShadowEffect_Terrain ); }
            set { workingDisplayProfileSet.ShadowEffect_Terrain = value; NotifyPropertyChanged(); }
        }
#endif

        public void NotifyPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }


        public PreferencesWindow()
        {
            try
            {
                workingDisplayProfileSet = new BcDisplayProfileSet();
                workingDisplayProfileSet.CopyZoomLevelThresholds(BcConfig.Instance.VisualDisplayProfile);
                workingDisplayProfileSet.ShadowEffect_Model = BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Model;
                workingDisplayProfileSet.ShadowEffect_Terrain = BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Terrain;

                yourName = Properties.Settings.Default.YourName;
                yourURL = Properties.Settings.Default.YourURL;
                yourLicense = Properties.Settings.Default.YourLicense;
                yourGameSystem = Properties.Settings.Default.YourGameSystem;

                gridMajor = Properties.Settings.Default.GridMajor;
                gridMinor = Properties.Settings.Default.GridMinor;
                gridWidth = Properties.Settings.Default.GridWidth;
                GridTone = (BcTable.eTone)Enum.Parse(typeof(BcTable.eTone), Properties.Settings.Default.GridTone, true);

                snapAngle = Properties.Settings.Default.SnapAngle;
                turnDistance = Properties.Settings.Default.TurnDistance;
                hideMinor = Properties.Settings.Default.HideMinor2;
                moveAnimationDuration = Properties.Settings.Default.MoveAnimationDuration;
                gridUnits = MeasurmentUnits.stringToUnits(Properties.Settings.Default.GridUnits);
                NoKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.NoKeyMouseMoveOperation, true);
                AltKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.AltKeyMouseMoveOperation, true);
                CtrlKeyMouseMoveOperation = (TableControl.eMouseMoveOperation)Enum.Parse(typeof(TableControl.eMouseMoveOperation), Properties.Settings.Default.CtrlKeyMouseMoveOperation, true);

                singleModelName = Properties.Settings.Default.SingleModelName;
                if (Properties.Settings.Default.Formation == null || Properties.Settings.Default.Formation.Length == 0)
                {
                    formation = BcUnit.eFormation.Tight;
                }
                else
                {
                    formation = (BcUnit.eFormation)Enum.Parse(typeof(BcUnit.eFormation), Properties.Settings.Default.Formation, true);
                }
                deploymentFormationGap = Properties.Settings.Default.DeploymentFormationGap;
                maxFormationGap = Properties.Settings.Default.MaxFormationGap;
                formationGapMeasurmentUnit = MeasurmentUnits.stringToUnits(Properties.Settings.Default.FormationGapMeasurmentUnit);
                if (Properties.Settings.Default.BaseSize == null || Properties.Settings.Default.BaseSize.Length == 0)
                {
                    baseSize = BcUnit.eBaseSize.Square_20mm;
                }
                else
                {
                    baseSize = (BcUnit.eBaseSize)Enum.Parse(typeof(BcUnit.eBaseSize), Properties.Settings.Default.BaseSize, true);
                }

                autoLock = Properties.Settings.Default.AutoLock;
                wheelMovesEnabled = Properties.Settings.Default.WheelMovesEnabled;

                displayWheelMoves = Properties.Settings.Default.DisplayWheelMoves;
            }
            catch (Exception e)
            {
                BcLogger.Instance.Log(BcLogger.LogEntryType.Error, e);
            }

            InitializeComponent();

            // Load the combo boxes.
            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxGridUnits);

            BcCommonUtils.LoadEnumIntoList<TableControl.eMouseMoveOperation>(comboBoxMouseMove);
            BcCommonUtils.LoadEnumIntoList<TableControl.eMouseMoveOperation>(comboBoxMouseMoveCtrl);
            BcCommonUtils.LoadEnumIntoList<TableControl.eMouseMoveOperation>(comboBoxMouseMoveAlt);

            BcCommonUtils.LoadEnumIntoList<MeasurmentUnits.eMeasurmentUnits>(comboBoxFormationGapMeasurmentUnit);

            BcCommonUtils.LoadEnumIntoList<BcUnit.eFormation>(unit_Formation);
            BcCommonUtils.LoadEnumIntoList<BcUnit.eBaseSize>(unit_BaseSize);

            licensesHuman = BcConfig.Instance.IpRights.LicensesHuman;
            unit_YourLicense.ItemsSource = licensesHuman;

            gameSystems = BcConfig.Instance.IpRights.GameSystems;
            unit_YourGameSystem.ItemsSource = gameSystems;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            bool okSoFar = true;

            try
            {
                BcCommonUtils.CheckAllFieldsAreValid(this);

                Properties.Settings.Default.GridUnits = MeasurmentUnits.unitsToString(GridUnits);
                Properties.Settings.Default.GridMajor = gridMajor;
                Properties.Settings.Default.GridMinor = gridMinor;
                Properties.Settings.Default.GridWidth = gridWidth;
                Properties.Settings.Default.GridTone = GridTone.ToString("g");
                Properties.Settings.Default.SnapAngle = snapAngle;
                Properties.Settings.Default.TurnDistance = turnDistance;
                Properties.Settings.Default.HideMinor2 = hideMinor;
                Properties.Settings.Default.MoveAnimationDuration = moveAnimationDuration;
                Properties.Settings.Default.NoKeyMouseMoveOperation = NoKeyMouseMoveOperation.ToString("g");
                Properties.Settings.Default.AltKeyMouseMoveOperation = AltKeyMouseMoveOperation.ToString("g");
                Properties.Settings.Default.CtrlKeyMouseMoveOperation = CtrlKeyMouseMoveOperation.ToString("g");

                Properties.Settings.Default.SingleModelName = singleModelName;
                Properties.Settings.Default.Formation = formation.ToString("g");
                Properties.Settings.Default.DeploymentFormationGap = deploymentFormationGap;
                Properties.Settings.Default.MaxFormationGap = maxFormationGap;
                Properties.Settings.Default.FormationGapMeasurmentUnit = MeasurmentUnits.unitsToString(formationGapMeasurmentUnit);
                Properties.Settings.Default.BaseSize = baseSize.ToString("g");

                Properties.Settings.Default.YourName = yourName;
                Properties.Settings.Default.YourURL = yourURL;
                Properties.Settings.Default.YourLicense = yourLicense;
                Properties.Settings.Default.YourGameSystem = yourGameSystem;

                Properties.Settings.Default.AutoLock = autoLock;
                Properties.Settings.Default.WheelMovesEnabled = wheelMovesEnabled;

                Properties.Settings.Default.DisplayWheelMoves = displayWheelMoves;

                BcConfig.Instance.VisualDisplayProfile.CopyZoomLevelThresholds(workingDisplayProfileSet);
                BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Model = workingDisplayProfileSet.ShadowEffect_Model;
                BcConfig.Instance.VisualDisplayProfile.ShadowEffect_Terrain = workingDisplayProfileSet.ShadowEffect_Terrain;
                BcConfig.Instance.VisualDisplayProfile.SaveSettingsIni();
            }
            catch (Exception ex)
            {
                okSoFar = false;
                BcMessageBox.ShowError(this, ex.Message.ToString());
            }

            if (okSoFar == true)
            {
                DialogResult = true;
            }
        }

        private void buttonFactory_Click(object sender, RoutedEventArgs e)
        {
            GridMajor = 12;
            GridMinor = 1;
            GridUnits = MeasurmentUnits.eMeasurmentUnits.inches;
            HideMinor = 25;
            SnapAngle = 5;
            TurnDistance = 12;
            workingDisplayProfileSet.setDefaultZoomLevelThresholds();
            MoveAnimationDuration = VisualGameItem.DEFAULT_ANIMATION_DURATION;
            NoKeyMouseMoveOperation = TableControl.eMouseMoveOperation.MoveAndTurn;
            AltKeyMouseMoveOperation = TableControl.eMouseMoveOperation.Turn;
            CtrlKeyMouseMoveOperation = TableControl.eMouseMoveOperation.Move;
            GridWidth = 100;
            GridTone = BcTable.eTone.Dark;
            
            SingleModelName = BcUnit.DEFAULT_SINGLE_MODEL_NAME;
            Formation = BcUnit.eFormation.Tight;
            DeploymentFormationGap = 1;
            MaxFormationGap = 2;
            FormationGapMeasurmentUnit = MeasurmentUnits.eMeasurmentUnits.inches;
            BaseSize = BcUnit.DEFAULT_BASE_SIZE;
        }

        private void buttonShowAllHints_Click(object sender, RoutedEventArgs e)
        {
            BcHints.ReShowAllHints();
            BcConfig.Instance.SaveDefault();
        }
    }
}
