using System;
using System.IO;
using Xunit;

namespace lanbevo.Tests
{
    public class StartTests
    {
        // AddDefaultIPRights itself cannot run here: the first use of Settings initialises every
        // setting, and MainWindowPosition is a WPF Rect. This takes its steps on the loaded config.
        [Fact]
        public void ShippedStandardConfigSuppliesTheTemplatesOfANewGamesDefaultRights()
        {
            // put in place as the start does: from the program's folder into the user's folders
            string readme = Path.Combine(BcPathManager.Instance.UserDocs, BcPathManager.ReadMeFileName);
            File.WriteAllText(readme, "the user's own notes");
            BcPathManager.Instance.PlaceShippedFiles(AppContext.BaseDirectory);
            Assert.Equal("the user's own notes", File.ReadAllText(readme));
            Assert.True(File.Exists(Path.Combine(BcPathManager.Instance.UserExportDir, "lanbevo.css")));
            BcConfig.Instance.Load();
            BCIPRights config = BcConfig.Instance.IpRights;

            BCIPRight right = (BCIPRight)config.FindRight(BCIPRight.BASIC_REPORT_ATTRIBUTION).Clone();
            right.IpOwner = "Ann <Smith>";
            right.OwnerURL = "http://ann.example/";
            right.License.Copy(config.FindLicenseBySystemName("CC BY-SA 4.0"));

            Assert.Equal("<p>Battle report by <a href=\"http://ann.example/\">Ann &lt;Smith&gt;</a><br />\r\n"
                + "Licensed under <a href=\"https://creativecommons.org/licenses/by-sa/4.0/\">"
                + "Creative Commons Attribution-ShareAlike 4.0 International</a></p>", right.AsHTML());
            Assert.Contains("Little Wars", config.GameSystems);
            Assert.Equal("Played with the rules of Little Wars by H. G. Wells", config.FindRightBySystemName("Little Wars").AsText());
        }

        [Fact]
        public void AHintTurnedOffStaysOffWhenTheConfigIsLoadedAgain()
        {
            // as BcHintBox on closing, then the next start
            BcHints.SetShowHint(BcHints.eHints.ImportTerrain, false);
            BcConfig.Instance.SaveDefault();
            BcHints.ReShowAllHints();

            BcConfig.Instance.Load();
            Assert.False(BcHints.IsShowHint(BcHints.eHints.ImportTerrain));
            Assert.True(BcHints.IsShowHint(BcHints.eHints.NewArmyDef));
        }
    }
}