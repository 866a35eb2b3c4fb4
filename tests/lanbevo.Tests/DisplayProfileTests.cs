/*
 * Tests BcDisplayProfileSet's saved settings and how its per-zoom-level profiles follow the set's
 * options. Two tests save to the settings ini and read it back through a new set, showing that a
 * new set loads what was saved. The third only changes options on one set and checks that the Near
 * profile sees them without being touched itself.
 */
using Xunit;
using Level = lanbevo.BcDisplayProfile.eZoomLevel;
using Combo = lanbevo.BcDisplayProfile.eUnitModelCombo;

namespace lanbevo.Tests
{
    public class DisplayProfileTests
    {
        [Fact]
        public void PreferencesThresholdsAndShadowsAreSavedToTheIniAndPickTheZoomLevelOfANewSet()
        {
            // as PreferencesWindow: a working set is edited, copied into the global set and saved
            BcDisplayProfileSet working = new BcDisplayProfileSet();
            working.setZoomLevelThreshold(Level.Far, 5);
            working.setZoomLevelThreshold(Level.Mid, 22);
            working.setZoomLevelThreshold(Level.Near, 45);
            working.setZoomLevelThreshold(Level.UpClose, 90);
            BcDisplayProfileSet global = new BcDisplayProfileSet();
            global.CopyZoomLevelThresholds(working);
            global.ShadowEffect_Terrain = 20;
            global.SaveSettingsIni();

            BcDisplayProfileSet reread = new BcDisplayProfileSet();
            // Thresholds are lower bounds: below Far's 5 is VeryFar, 21.9 is still Far, and
            // exactly 22 reaches Mid, so each threshold includes its own value.
            Assert.Equal(Level.VeryFar, reread.ZoomLevelFromZoom(4.9));
            Assert.Equal(Level.Far, reread.ZoomLevelFromZoom(21.9));
            Assert.Equal(Level.Mid, reread.ZoomLevelFromZoom(22));
            Assert.Equal(Level.Near, reread.ZoomLevelFromZoom(89));
            Assert.Equal(Level.UpClose, reread.ZoomLevelFromZoom(400));
            Assert.Equal(20, reread.ShadowEffect_Terrain);

            // Once the defaults are back, zoom 100 counts as UpClose, whereas with the saved
            // thresholds 89 was only Near.
            reread.setDefaultZoomLevelThresholds();
            Assert.Equal(Level.UpClose, reread.ZoomLevelFromZoom(100));
        }

        [Fact]
        public void ExternalLabelSizeStepsAreSavedAndFollowedByTheProfiles()
        {
            BcDisplayProfileSet set = new BcDisplayProfileSet();
            set.ExternalLabelFontHeight = BcDisplayProfileSet.LABELSIZE_Medium;
            set.MakeExternalLabelFontHeightBigger();
            double bigger = set.ExternalLabelFontHeight;
            Assert.True(bigger > BcDisplayProfileSet.LABELSIZE_Medium);
            set.SaveSettingsIni();

            BcDisplayProfileSet reread = new BcDisplayProfileSet();
            Assert.Equal(bigger, reread.ExternalLabelFontHeight);
            Assert.Equal(bigger, reread.Profile(Level.Near).ExternalLabelFontHeight);
            reread.MakeExternalLabelFontHeightSmaller();
            // One step bigger and one step smaller returns to medium; the values are compared to 9
            // decimal places.
            Assert.Equal(BcDisplayProfileSet.LABELSIZE_Medium, reread.ExternalLabelFontHeight, 9);
        }

        [Fact]
        public void ProfilesFollowTheSetsLabelArrowAndUnitModelOptions()
        {
            BcDisplayProfileSet set = new BcDisplayProfileSet();
            BcDisplayProfile near = set.Profile(Level.Near);

            set.ShowExternalLabel = BcDisplayProfile.eShowExternalLabel.DeploymentTurnOnly;
            // DeploymentTurnOnly shows the outside label on turn 1 but not on turn 2; the option
            // is set on the set and read through the profile fetched before it.
            Assert.True(near.OutsideLabelOnTurn(1));
            Assert.False(near.OutsideLabelOnTurn(2));
            set.ShowExternalLabel = BcDisplayProfile.eShowExternalLabel.Show;
            Assert.True(near.OutsideLabelOnTurn(2));
            set.ShowExternalLabel = BcDisplayProfile.eShowExternalLabel.Hide;
            Assert.False(near.OutsideLabelOnTurn(1));

            Assert.True(near.DrawUnitMoveArrow);
            set.HideAllMovementArrows = true;
            Assert.False(near.DrawUnitMoveArrow);

            Assert.Equal(Combo.UnitWithModels, near.UnitModelCombo(BcUnit.eFormation.Tight, false));
            Assert.Equal(near.LooseUnitModelCombo, near.UnitModelCombo(BcUnit.eFormation.Loose_Staggered, false));
            set.OverRideUnitModelCombo = Combo.ModelsOnly;
            Assert.Equal(Combo.ModelsOnly, near.UnitModelCombo(BcUnit.eFormation.Tight, false));
            // The override beats the formation, but passing true as the second argument gives
            // UnitOnly even with ModelsOnly set.
            Assert.Equal(Combo.UnitOnly, near.UnitModelCombo(BcUnit.eFormation.Tight, true));
        }
    }
}
