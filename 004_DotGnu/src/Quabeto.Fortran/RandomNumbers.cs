using System;

namespace Quabeto.Fortran {
    public sealed class RandomNumber {

        private static uint[] randomTable = null;
        private static uint theSeed = initialSeed;

        private static int randomPos;

        private const int  tableSize   = 624;
        private const int  tableOffset = 397;

        private const uint initialSeed = 54678665;
        private const float  scale24     = 5.9604645E-08f;
        private const double scale32     = 2.3283064365386963E-10;
        private const double scale53     = 1.1102230246251565E-16;

        /// <summary>
        /// Generate 32-bits of random data.
        /// </summary>
        public static uint NextUInt32 {
            get {
                if (randomTable == null) {
                    Seed = initialSeed;
                }
                if (randomPos == tableSize) {
                    int pos = randomPos = 0;
                    // This pass runs 227 times (positions 0 to 226) because z is pre-decremented.
                    // Each entry's partner lies 397 ahead, which has not been regenerated yet.
                    for (int z = 228; --z != 0; ) {
                        randomTable[pos] = randomTable[pos + tableOffset] ^ mergeInt(randomTable[pos],
                                                                                     randomTable[pos + 1]);
                        ++pos;
                    }
                    for (int z = tableOffset; --z != 0; ) {
                        // These 396 passes fill positions 227 to 622. Here the partner index wraps
                        // to the front entries already regenerated above, so the order of the two
                        // loops matters.
                        randomTable[pos] = randomTable[pos + tableOffset - tableSize] ^
                                           mergeInt(randomTable[pos], randomTable[pos + 1]);
                        ++pos;
                    }
                    // Position 623 pairs with entry 0, closing the ring.
                    randomTable[pos] = randomTable[pos + tableOffset - tableSize] ^
                                       mergeInt(randomTable[pos], randomTable[0]);
                }

                uint curr = randomTable[randomPos++];

                curr ^= (curr >> 11);
                curr ^= (curr << 7) & 0x9D2C5680;
                curr ^= (curr << 15) & 0xEFC60000;

                return curr ^ (curr >> 18);
            }
        }

        /// <summary>
        /// Gets or sets the seed.
        /// </summary>
        public static uint Seed {
            get {
                return theSeed;
            }
            set {
                if (randomTable == null) {
                    randomTable = new uint[tableSize];
                }

                // A zero seed is stored as 1, so Seed reads back 1 after being set to 0.
                if (value == 0) {
                    value = 1;
                }

                randomTable[0] = theSeed = value;
                for (int i = 1; i < tableSize; i++) {
                    // The uint arithmetic must wrap modulo 2^32. Under checked overflow it would
                    // throw.
                    randomTable[i] = (1812433253 * (randomTable[i - 1] ^ (randomTable[i - 1] >> 30)) + ((uint)i));
                }

                // This forces a full regeneration on the next draw.
                randomPos = tableSize;
            }
        }

        /// <summary>
        /// Returns a random number (0..<1) with 24-bit precision in a Single.
        /// </summary>
        public static float NextSingle {
            get {
                // scale24 is 2^-24, so the 24 kept bits give at most (2^24-1)/2^24, which is below
                // 1.
                return (float)((NextUInt32 >> 8) * scale24);
            }
        }

        /// <summary>
        /// Returns a random number (0..<1) with 32-bit precision in a Double.  It uses a single
        /// 32-bit value from the generator and can be used where LSB randomness is less important.
        /// </summary>
        public static double NextDoubleQ {
            get {
                return NextUInt32 * scale32;
            }
        }

        /// <summary>
        /// Generate a random number (0..<1) with 53-bit precision.
        /// </summary>
        public static double NextDouble {
            get {
                // The first draw supplies 26 high bits and the second supplies 27 low bits.
                // Together they make 53 bits, scaled by 2^-53.
                return ((((ulong)(NextUInt32 >> 6)) << 27 | (NextUInt32 >> 5)) * scale53);
            }
        }

        /// <summary>
        /// Returns 16-bits of random data.
        /// </summary>
        public static short NextInt16 {
            get {
                return (short)(NextUInt32 >> 16);
            }
        }

        /// <summary>
        /// Returns 32-bits of random data.
        /// </summary>
        public static int NextInt32 {
            get {
                return (int)NextUInt32;
            }
        }

        /// <summary>
        /// Returns 64-bits of random data.
        /// </summary>
        public static long NextInt64 {
            get {
                // The first draw becomes the high half.
                return (((long)NextUInt32) << 32) | NextUInt32;
            }
        }

        private static uint mergeInt(uint u, uint v) {
            return ((((u & 0x80000000) | (v & 0x7FFFFFFF)) >> 1) ^
                    (((v & 0x00000001) != 0) ? 2567483615 : 0));
        }
    }
}
