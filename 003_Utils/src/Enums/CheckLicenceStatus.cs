using System;

namespace Utils.Enums
{
    /// <summary>
    /// Licence status (bitwise OR)
    /// </summary>
    [Flags]
    public enum CheckLicenceStatus
    {
        /// <summary>
        /// Flag values are powers of two so a status can combine them, e.g. Valid | AlmostExpired =
        /// 3; test with HasFlag or a mask, not ==.
        /// </summary>
        Valid = 1,
        /// <summary>
        /// A value of 0 is not named, so a default-initialised status matches none of these flags.
        /// </summary>
        AlmostExpired = 2,
        TooManyComputers = 4,
        Expired = 8
    }
}
