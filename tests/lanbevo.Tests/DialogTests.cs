using System;
using System.Xml.Linq;
using Xunit;

namespace lanbevo.Tests
{
    public class DialogTests
    {
        [Fact]
        public void AnIPRightsNotesAreSavedAndLoadedWithTheRights()
        {
            // the rights dialog edits a clone, and the game saves and loads the rights
            var rights = new BCIPRights();
            rights.Add(new BCIPRight { IpOwner = "Ann", Notes = "Asked Ann by mail" });
            var saved = new XElement("game");
            ((BCIPRights)rights.Clone()).SaveXML(saved);

            var loaded = new BCIPRights();
            loaded.LoadXML(saved);
            Assert.Equal("Asked Ann by mail", loaded.Rights[0].Notes);
        }

        [Fact]
        public void ARefreshLeavesAnUnchangedScenarioListAlone()
        {
            // a config of its own, as other tests load the shared one
            var config = (BcConfig)Activator.CreateInstance(typeof(BcConfig), true);
            config.Scenarios.Add("Pitched battle");
            config.Recalc();
            int changes = 0;
            config.ScenariosWithEditItem.CollectionChanged += (s, e) => changes++;

            config.Recalc();
            Assert.Equal(0, changes);

            config.Scenarios.Add("Last stand");
            config.Recalc();
            Assert.Equal(new[] { "Pitched battle", "Last stand", "<Edit Scenarios>" }, config.ScenariosWithEditItem);
        }
    }
}
