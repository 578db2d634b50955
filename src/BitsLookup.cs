/*
 * Counts set bits in a 32-bit value by adding four byte lookups from a 256-entry table that the
 * static constructor fills before the first call.
 */
namespace WelvaTro
{
    public static class BitsLookup
    {
        private static readonly byte[] BitsLookupTable;

        static BitsLookup()
        {
            BitsLookupTable = new byte[256];
            InitializeLookupTable();
        }

        private static void InitializeLookupTable()
        {
            for (int c = 0; c < 256; c++)
            {
                // Entry c is its low bit plus entry c/2, which is already filled. Example: 6 is 0
                // + entry 3, giving 2.
                BitsLookupTable[c] = (byte)((c & 1) + BitsLookupTable[c / 2]);
            }
        }

        public static int BitsCount(uint val)
        {
            return BitsLookupTable[val & 0xFF]
                 + BitsLookupTable[(val >> 8) & 0xFF]
                 + BitsLookupTable[(val >> 16) & 0xFF]
                 + BitsLookupTable[(val >> 24) & 0xFF];
        }
    }
}
