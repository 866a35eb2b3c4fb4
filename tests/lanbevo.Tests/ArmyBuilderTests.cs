/*
 * Checks that ABUnit.Parse reads a roster unit whose costs are written with decimals: 85.0 becomes
 * 85 points, the count attribute gives 29 models, and the unit inside the link element becomes its
 * single member, with 35 points and 35 squad points.
 */
using System.Xml.Linq;
using Xunit;

namespace lanbevo.Tests
{
    public class ArmyBuilderTests
    {
        [Fact]
        public void RosterUnitWithDecimalCostsReadsPointsOfUnitAndLinkedMembers()
        {
            var unitEl = XElement.Parse(
                "<unit count=\"29\" sizemin=\"29\" sizemax=\"29\" costvalue=\"85.0\" name=\"Empire General on Warhorse\">" +
                "  <link name=\"Battlestandard Bearer\" costvalue=\"35.0\">" +
                "    <unit name=\"Standard Bearer\" count=\"1\" sizemin=\"1\" sizemax=\"1\" costvalue=\"35.0\" />" +
                "  </link>" +
                "</unit>");
            var unit = new ABUnit();

            Assert.True(unit.Parse(unitEl));
            Assert.Equal(85, unit.Points);
            Assert.Equal(29, unit.NumModels);
            var member = Assert.Single(unit.Units);
            Assert.Equal(35, member.Points);
            Assert.Equal(35, member.SquadPoints);
        }
    }
}
