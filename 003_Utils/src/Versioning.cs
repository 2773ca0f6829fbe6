namespace Utils
{
    /// <summary>
    /// Version constants kept in one place so assembly attributes elsewhere can share them; the "*"
    /// lets the build fill in build and revision numbers.
    /// </summary>
    public static class Versioning
    {
        /// <summary>
        /// Assembly version
        /// </summary>
        public const string AssemblyVersion = "1.1.*";

        /// <summary>
        /// Assembly file version
        /// </summary>
        public const string AssemblyFileVersion = "1.1.0.0";
    }
}
