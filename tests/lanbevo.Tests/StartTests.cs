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
            BcPathManager.Instance.PlaceShippedFiles(AppContext.BaseDirectory);
            Assert.True(File.Exists(Path.Combine(BcPathManager.Instance.UserDocs, BcPathManager.ReadMeFileName)));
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
    }
}
