/*
 * Lists the check-cycle states. Declaration order matters, because CheckProcess only handles
 * server replies while the status compares greater than Restart.
 */
#region Usings
#endregion //Usings

namespace EntryPoint
{
    public enum CheckProcessStatus
    {
        Start,
        Restart,
        Connect,
        Connecting,
        Connected,
        ConnectError,
        CheckLicence,
        CheckingLicence,
        CheckedLicence,
        CheckLicenceError,
        CheckVersion,
        CheckingVersion,
        CheckedVersion,
        CheckVersionError
    };
}
