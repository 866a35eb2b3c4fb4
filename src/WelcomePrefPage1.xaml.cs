/*
 * Presents three two-way preference questions as pairs of radio buttons and writes changed answers
 * back to the application settings. The constructor calls Reload, which reads grid units,
 * formation and base size from settings, turns each into a yes/no answer kept in q1a–q3a, and
 * checks the matching button. Save compares each pair's current state with the answer Reload
 * recorded and writes only the settings whose answer changed, so Reload must have run first.
 * Validate does nothing.
 */
using System;

namespace lanbevo
{
	/// <summary>
	/// Interaction logic for WelcomePrefPage1.xaml
	/// </summary>
	public partial class WelcomePrefPage1 : System.Windows.Controls.Page, IBcWizPage
	{
		/// <summary>
		/// These are filled by Reload and used there only to work out the q1a–q3a answers.
		/// </summary>
		MeasurmentUnits.eMeasurmentUnits gridUnits;
		BcUnit.eFormation formation;
		BcUnit.eBaseShape baseShape;

		//current value
		bool q1a, q2a, q3a;


        public WelcomePrefPage1()
		{
			this.InitializeComponent();
            Reload();
		}

        #region IBcWizPage Members

        public void Reload()
        {
            gridUnits = MeasurmentUnits.stringToUnits(lanbevo.Properties.Settings.Default.GridUnits);
            // A missing or empty Formation setting falls back to Tight. Otherwise Enum.Parse
            // matches the stored name without regard to case and throws if the name is unknown.
            if (lanbevo.Properties.Settings.Default.Formation == null || lanbevo.Properties.Settings.Default.Formation.Length == 0)
                formation = BcUnit.eFormation.Tight;
            else
                formation = (BcUnit.eFormation)Enum.Parse(typeof(BcUnit.eFormation), lanbevo.Properties.Settings.Default.Formation, true);
            BcUnit.eBaseSize baseSize = BcUnit.eBaseSize.Square_20mm;
            if (lanbevo.Properties.Settings.Default.BaseSize == null || lanbevo.Properties.Settings.Default.BaseSize.Length == 0)
                baseSize = BcUnit.eBaseSize.Square_20mm;
            else
                baseSize = (BcUnit.eBaseSize)Enum.Parse(typeof(BcUnit.eBaseSize), lanbevo.Properties.Settings.Default.BaseSize, true);

            //add a dummy unit
            BcUnit dummy = new BcUnit();
            // A temporary BcUnit is given the stored size so that the shape question follows
            // whatever shape BcUnit derives for that size.
            dummy.BaseSize = baseSize;
            this.baseShape = dummy.BaseShape;

            q1a = (gridUnits == MeasurmentUnits.eMeasurmentUnits.inches);
            q2a = (formation == BcUnit.eFormation.Tight);
            q3a = (baseShape == BcUnit.eBaseShape.Rectangle);

            if (q1a)
                this.radioButton1a.IsChecked = true;
            else
                this.radioButton1b.IsChecked = true;
            if (q2a)
                this.radioButton2a.IsChecked = true;
            else
                this.radioButton2b.IsChecked = true;
            if (q3a)
                this.radioButton3a.IsChecked = true;
            else
                this.radioButton3b.IsChecked = true;
        }

        public void Validate()
        {
        }

        public void Save()
        {
            // This compares the nullable IsChecked with the answer Reload recorded. When the
            // answer is unchanged, the existing settings are left as they are, including any
            // custom grid spacing.
            if (this.radioButton1a.IsChecked != q1a)
            { //something has changed
                if (this.radioButton1a.IsChecked.Value)
                {
                    // Choosing inches resets the grid to 12 major and 1 minor. Choosing cm resets
                    // it to 10 major and 2 minor.
                    lanbevo.Properties.Settings.Default.GridUnits = MeasurmentUnits.unitsToString(MeasurmentUnits.eMeasurmentUnits.inches);
                    lanbevo.Properties.Settings.Default.GridMajor = 12.0f;
                    lanbevo.Properties.Settings.Default.GridMinor = 1.0f;
                }
                else
                {
                    lanbevo.Properties.Settings.Default.GridUnits = MeasurmentUnits.unitsToString(MeasurmentUnits.eMeasurmentUnits.cm);
                    lanbevo.Properties.Settings.Default.GridMajor = 10.0f;
                    lanbevo.Properties.Settings.Default.GridMinor = 2.0f;
                }
            }
            if (this.radioButton2a.IsChecked != q2a)
            { //something has changed
                if (this.radioButton2a.IsChecked.Value)
                    lanbevo.Properties.Settings.Default.Formation = BcUnit.eFormation.Tight.ToString("g");
                else
                    lanbevo.Properties.Settings.Default.Formation = BcUnit.eFormation.Loose_Staggered.ToString("g");
            }
            if (this.radioButton3a.IsChecked != q3a)
            { //something has changed
                // Each answer stores one specific size, Square_20mm or Round_25mm, so any other
                // stored size is replaced.
                if (this.radioButton3a.IsChecked.Value)
                    lanbevo.Properties.Settings.Default.BaseSize = BcUnit.eBaseSize.Square_20mm.ToString("g");
                else
                    lanbevo.Properties.Settings.Default.BaseSize = BcUnit.eBaseSize.Round_25mm.ToString("g");
            }
        }

        #endregion
    }
}
