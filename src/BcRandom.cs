/*
 * Wraps one shared System.Random, created with the instance, as the program's source of random
 * numbers.
 */
using System;

namespace lanbevo
{
    /// <summary>
    /// singleton
    /// </summary>
    class BcRandom
    {
        public static BcRandom Instance { get { return instance; } }        //thread unsafe
        private static readonly BcRandom instance = new BcRandom();		//thread unsafe

        private Random rnd;

        public static bool IsDefined()
        {
            return (BcRandom.instance != null);
        }

        private BcRandom()
        {
            this.rnd = new Random();
        }
        public static void Init()
        {
        }

        public double randDouble()
        {
            return this.rnd.NextDouble();
        }

        /// <summary>
        /// Next excludes max, so randInt(1, 7) gives 1 to 6, returned as a double.
        /// </summary>
        public double randInt(int min, int max)
        {
            return this.rnd.Next(min, max);
        }

    }
}
