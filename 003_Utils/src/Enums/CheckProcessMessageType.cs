/*
 * Five values numbered 0 to 4, with Information as the default.
 */
namespace Utils.Enums
{
    public enum CheckProcessMessageType
    {
        Information,
        Warning,
        Alert,
        Error,
        UpdateSoftware
    }
}
