using System.Xml.Linq;
using Xunit;

namespace lanbevo.Tests
{
    /// <summary>
    /// Only an empty component list runs here: BcComponent holds Color fields, so anything that
    /// makes, loads or looks up a component (the states, the manager, a list's LoadXML) needs WPF.
    /// </summary>
    public class ComponentTests
    {
        [Fact]
        public void AGameWithNoTerrainSavesAnEmptyTerrainElementAndSoDoesACopyOfIt()
        {
            // as BcGame.SaveXML for a new game, and after Edit Game Details or Import Terrain cloned it
            BcComponentStateList terrain = new BcComponentStateList("terrain");
            XElement root = new XElement("battchron");
            terrain.SaveXML(root);
            terrain.Clone().SaveXML(root);

            Assert.Equal("<battchron><terrain count=\"0\" /><terrain count=\"0\" /></battchron>", root.ToString(SaveOptions.DisableFormatting));
        }
    }
}
