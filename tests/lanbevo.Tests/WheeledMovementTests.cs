using System;
using Xunit;

namespace lanbevo.Tests
{
    public class WheeledMovementTests
    {
        // A unit block 4 inches wide, attached at the middle of its front edge as BcUnitState sizes it.
        private static readonly BcDimension Block = new BcDimension { X = 4, Y = 2, CX = 2, CY = 0 };
        private static readonly BcPosition Start = new BcPosition(20, 30, 40);

        private static BcUnitState UnitAt(BcUnit unit, BcPosition position)
        {
            BcUnitState state = new BcUnitState(unit, null, null);
            state.Position = position;
            state.Dimension = Block;
            return state;
        }

        // As BcState.UserKeyMove wheels: a turn about the front corner on the side turned towards.
        private static BcPosition Wheel(BcPosition from, double degrees)
        {
            BcPosition adjustment = new BcPosition(degrees > 0 ? Block.X - Block.CX : -Block.CX, 0);
            adjustment.NormalizedA = degrees;
            return adjustment.RotatePointAroundThisRelativePoint(from);
        }

        // As BcState.UserKeyMove steps: x to the right and y backwards, in the unit's facing.
        private static BcPosition Step(BcPosition from, double x, double y)
        {
            return new BcPosition(x, y).RotateAndTransFormRelative(from);
        }

        private static string RefreshLog(BcPosition moved, out BcUnitState unit)
        {
            BcUnit u = new BcUnit();
            BcUnitState prev = UnitAt(u, Start);
            unit = UnitAt(u, moved);
            return unit.RefreshLog(new LogOptions(), prev);
        }

        [Theory]
        [InlineData(30, "right")]
        [InlineData(-30, "left")]
        public void BattleLogReportsAKeyboardWheelByTheDistanceOfTheOuterCorner(double degrees, string side)
        {
            string log = RefreshLog(Wheel(Start, degrees), out BcUnitState unit);

            Assert.Equal("  " + unit.IndexedLabel + ": Moved 2.1 inches (wheeled 30 degrees " + side + "). " + Environment.NewLine, log);
            WheeledMovement wheel = unit.WheeledMove;
            Assert.True(wheel.HasWheeledMoved);
            Assert.Equal(degrees > 0, wheel.PivotStartIsRight);
            // The pivot corner stays put, the other one swings forward from behind the new front.
            BcPosition pivotStart = degrees > 0 ? wheel.Res_RstartPos : wheel.Res_LstartPos;
            BcPosition pivotEnd = degrees > 0 ? wheel.Res_RendPos : wheel.Res_LendPos;
            Assert.Equal(0, pivotStart.CalcRelativePosition(pivotEnd).Pythag(), 9);
            Assert.True((degrees > 0 ? wheel.Res_LstartPos : wheel.Res_RstartPos).Y > 1);
        }

        [Theory]
        [InlineData(180, "right")]
        [InlineData(-180, "left")]
        public void AHalfTurnIsAWheelAboutTheFrontCornerOnEitherSide(double degrees, string side)
        {
            string log = RefreshLog(Wheel(Start, degrees), out BcUnitState unit);
            Assert.EndsWith(": Moved 12.6 inches (wheeled 180 degrees " + side + "). " + Environment.NewLine, log);
            Assert.Equal(degrees > 0, unit.WheeledMove.PivotStartIsRight);
        }

        [Fact]
        public void AWheelSplitsIntoPivotsAboutFrontCornersAndAStraightMoveForward()
        {
            string log = RefreshLog(Wheel(Step(Wheel(Start, 30), 0, -2), -15), out BcUnitState unit);
            Assert.EndsWith(": Moved 5.1 inches (wheeled 30 degrees right, 2.0 inches forward, wheeled 15 degrees left). " + Environment.NewLine, log);
            Assert.True(unit.WheeledMove.PivotStartIsRight);
            Assert.False(unit.WheeledMove.PivotEndIsRight);

            // Straight ahead is a wheel without a pivot: a plain move, with no outline to draw.
            log = RefreshLog(Step(Start, 0, -2), out unit);
            Assert.EndsWith(": Moved 2.0 inches. " + Environment.NewLine, log);
            Assert.False(unit.WheeledMove.HasWheeledMoved);
        }

        [Fact]
        public void MovesNoWheelCanMakeAreLoggedAsNotPossible()
        {
            BcPosition turned = Start;
            turned.NormalizedA = Start.A + 30;
            // A step back, a step sideways, and a turn on the spot followed by a move forward.
            string log = null;
            foreach (BcPosition moved in new[] { Step(Start, 0, 2), Step(Start, 1, 0), Step(turned, 0, -2) })
            {
                log = RefreshLog(moved, out BcUnitState unit);
                Assert.Contains(": Wheel not possible. ", log);
                Assert.Null(unit.WheeledMove);
            }
            Assert.Contains(" Turned 30 degrees right. ", log);
        }
    }
}
