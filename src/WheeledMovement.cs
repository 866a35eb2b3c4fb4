using System;
using System.Collections.Generic;
using System.Text;

namespace lanbevo
{
    /// <summary>
    /// A wheel is read as up to three parts: a pivot about a front corner, a straight move forward
    /// and a second pivot about a front corner. Clockwise pivots turn about the right corner and
    /// anticlockwise ones about the left, as BcState.UserKeyMove makes them. A straight move
    /// forward is a wheel with no pivot.
    /// </summary>
    public class WheeledMovement
    {
        private const double DistanceTolerance = 0.001;     // inches
        private const double AngleTolerance = 0.01;         // degrees

        // The pivot sides tried in turn, start and end: same side first, so that a straight move
        // or a single pivot is never read as two opposite pivots.
        private static readonly bool[,] pivotSides = { { true, true }, { false, false }, { true, false }, { false, true } };

        private bool hasWheeledMoved;
        private bool pivotStartIsRight;
        private bool pivotEndIsRight;
        private BcPosition lStartPos;
        private BcPosition rStartPos;
        private BcPosition lP1Pos;
        private BcPosition rP1Pos;
        private BcPosition lP2Pos;
        private BcPosition rP2Pos;
        private BcPosition lEndPos;
        private BcPosition rEndPos;

        public bool HasWheeledMoved { get { return hasWheeledMoved; } }
        public bool PivotStartIsRight { get { return pivotStartIsRight; } }
        public bool PivotEndIsRight { get { return pivotEndIsRight; } }

        // The front corners in inches, relative to the unit's current position and facing.
        public BcPosition Res_LstartPos { get { return lStartPos; } }
        public BcPosition Res_RstartPos { get { return rStartPos; } }
        public BcPosition Res_LP1Pos { get { return lP1Pos; } }
        public BcPosition Res_RP1Pos { get { return rP1Pos; } }
        public BcPosition Res_LP2Pos { get { return lP2Pos; } }
        public BcPosition Res_RP2Pos { get { return rP2Pos; } }
        public BcPosition Res_LendPos { get { return lEndPos; } }
        public BcPosition Res_RendPos { get { return rEndPos; } }

        /// <summary>
        /// distance is the move relative to the previous position and facing. The logged distance
        /// is the one the outer corner travels: the arcs of the pivots plus the straight part.
        /// Example: a 4 inch wide unit wheeling 30 degrees right gives "Moved 2.1 inches (wheeled
        /// 30 degrees right). ". Returns false, and logs nothing, when the move is no wheel.
        /// </summary>
        public bool LogWheeledMove(ref StringBuilder sb, BcPosition distance, BcDimension dimension, string movePrefix)
        {
            BcPosition left = new BcPosition(-dimension.CX, -dimension.CY);
            BcPosition right = new BcPosition(dimension.X - dimension.CX, -dimension.CY);

            for (int i = 0; i < pivotSides.GetLength(0); i++)
            {
                bool startIsRight = pivotSides[i, 0];
                bool endIsRight = pivotSides[i, 1];
                BcPosition pivot1 = startIsRight ? right : left;
                double angle1, straight, angle2;
                bool fits = fitWheel(distance, pivot1, endIsRight ? right : left, out angle1, out straight, out angle2);
                // A single half turn about one corner is a pivot to either side.
                if (fits && straight == 0 && angle2 == 0 && Math.Abs(angle1) > 180 - AngleTolerance)
                    angle1 = startIsRight ? 180 : -180;
                if (!fits
                    || !isPivotOnSide(angle1, startIsRight)
                    || !isPivotOnSide(angle2, endIsRight))
                {
                    continue;
                }

                pivotStartIsRight = startIsRight;
                pivotEndIsRight = endIsRight;
                hasWheeledMoved = Math.Abs(angle1) > AngleTolerance || Math.Abs(angle2) > AngleTolerance;

                BcPosition start = new BcPosition(0, 0);
                BcPosition afterPivot = new BcPosition(pivot1.X, pivot1.Y, angle1).RotatePointAroundThisRelativePoint(start);
                BcPosition afterStraight = new BcPosition(0, -straight).RotateAndTransFormRelative(afterPivot);

                lStartPos = left.CalcRelativePosition(distance);
                rStartPos = right.CalcRelativePosition(distance);
                lP1Pos = left.RotateAndTransFormRelative(afterPivot).CalcRelativePosition(distance);
                rP1Pos = right.RotateAndTransFormRelative(afterPivot).CalcRelativePosition(distance);
                lP2Pos = left.RotateAndTransFormRelative(afterStraight).CalcRelativePosition(distance);
                rP2Pos = right.RotateAndTransFormRelative(afterStraight).CalcRelativePosition(distance);
                lEndPos = left;
                rEndPos = right;

                double outer = straight + ((Math.Abs(angle1) + Math.Abs(angle2)) * BcUtil.DEG_TO_RAD * dimension.X);
                sb.AppendFormat("{0}{1:0.0} inches", movePrefix, outer);
                if (hasWheeledMoved)
                {
                    List<string> parts = new List<string>();
                    if (Math.Abs(angle1) > AngleTolerance)
                        parts.Add(describePivot(angle1));
                    if (straight > DistanceTolerance)
                        parts.Add(string.Format("{0:0.0} inches forward", straight));
                    if (Math.Abs(angle2) > AngleTolerance)
                        parts.Add(describePivot(angle2));
                    sb.AppendFormat(" ({0})", string.Join(", ", parts));
                }
                sb.Append(". ");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The second pivot corner stays put during the second pivot, so at the end it is where
        /// the first pivot and the straight move took it. That fixes the first pivot angle and the
        /// straight distance; the second pivot turns the rest of the way.
        /// </summary>
        private static bool fitWheel(BcPosition distance, BcPosition pivot1, BcPosition pivot2,
            out double angle1, out double straight, out double angle2)
        {
            BcPosition endCorner = pivot2.RotateAndTransFormRelative(distance);
            // Seen from pivot1 facing along the straight part, the end corner lies across the
            // front (0 or the unit width) and the straight distance ahead.
            double across = pivot2.X - pivot1.X;
            double reach = new BcPosition(endCorner.X - pivot1.X, endCorner.Y - pivot1.Y).Pythag();

            angle1 = 0;
            straight = 0;
            angle2 = 0;
            if (reach < Math.Abs(across) - DistanceTolerance)
                return false;

            straight = Math.Sqrt(Math.Max(0, (reach * reach) - (across * across)));
            if (across == 0 && straight < DistanceTolerance)
            {
                // A single pivot: the corner never moved.
                straight = 0;
                angle1 = BcPosition.DirectionalAngle(distance.A);
            }
            else
            {
                BcPosition origin = new BcPosition(0, 0);
                angle1 = BcPosition.DirectionalAngle(pivot1.calcAngle(endCorner) - origin.calcAngle(new BcPosition(across, -straight)));
                angle2 = BcPosition.DirectionalAngle(distance.A - angle1);
            }
            return true;
        }

        private static bool isPivotOnSide(double angle, bool isRight)
        {
            return isRight ? angle > -AngleTolerance : angle < AngleTolerance;
        }

        private static string describePivot(double angle)
        {
            return string.Format("wheeled {0:0} degrees {1}", Math.Abs(angle), (angle < 0) ? "left" : "right");
        }
    }
}
