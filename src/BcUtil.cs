using System;

namespace lanbevo
{
    /// <summary>
    /// Angle constants for the position maths
    /// </summary>
    public static class BcUtil
    {
        public const double DEG_TO_RAD = Math.PI / 180.0;
        public const double RAD_TO_DEG = 180.0 / Math.PI;
        public const double PI_MUL_2 = Math.PI * 2.0;
        public const double PI_DIV_2 = Math.PI / 2.0;
    }
}
