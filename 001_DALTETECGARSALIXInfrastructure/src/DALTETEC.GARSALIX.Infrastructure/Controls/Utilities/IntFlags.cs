/*
 * Bit helpers over int flag masks: tests, in-place set and clear through ref, and a Change that
 * returns a new value and leaves the input alone.
 */
namespace DALTETEC.GARSALIX.Infrastructure.Controls.Utilities
{
    public static class IntFlags
    {
        /// <summary>
        /// True if any bit of checkBits is set, not only when all are: IsSet(0b0100, 0b0110) is
        /// true.
        /// </summary>
        public static bool IsSet(int flags, int checkBits) { return ((flags & checkBits) != 0); }
        public static bool IsNotSet(int flags, int checkBits) { return ((flags & checkBits) == 0); }
        public static void Set(ref int flags, int setBits) { flags |= setBits; }
        public static void Unset(ref int flags, int clearBits) { flags &= ~clearBits; }
        public static int Change(int flags, int changeBits, bool set) { return set ? flags | changeBits : flags & ~changeBits; }
        public static void Clear(ref int flags) { flags = 0; } // Unset all flags.
    }
}
