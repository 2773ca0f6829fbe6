/*
 * Three values, None = 0, Set = 1 and Unset = 2; the default is None.
 */
namespace Utils.JSON
{
    public enum UpdateConfigOperation
    {
        None,
        Set,
        Unset
    }
}
