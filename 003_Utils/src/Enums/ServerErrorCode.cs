namespace Utils.Enums
{
    /// <summary>
    /// Code returned by server to indicate error
    /// </summary>
    public enum ServerErrorCode
    {
        /// <summary>
        /// Values run 0 to 12 in order; inserting a member shifts every later code, and both sides
        /// of the exchange must agree on them.
        /// </summary>
        None,
        UnknowCustomer,
        UnknowLicence,
        UnknowComputer,
        UnknowCommand,
        ComputerKeyMissing,
        NotIdentifiedUser,
        TooManyTentative,
        NotIdentifiedComputer,
        BadVersion,
        BadDllHash,
        BadArguments,
        BadComputerKey,

        /// <summary>
        /// AesKeyMismatch is pinned at 255 so it stays fixed however many codes are added above it.
        /// Make sure that UpdateConfigOperation not reach 255 value
        /// </summary>
        AesKeyMismatch = 0xFF,
    }
}
