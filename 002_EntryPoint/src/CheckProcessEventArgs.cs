/*
 * Event argument types for CheckProcessEvent. The runtime type of each instance tells the handler
 * which action to take, and only the update notice carries data beyond that.
 */
#region Usings
using System;
using Utils.Enums;
using EntryPoint.Resources;
#endregion //Usings

namespace EntryPoint
{
    #region CheckProcessEventArgs
    /// <summary>
    /// Abstract with a protected constructor, so only concrete subclasses are raised; it adds no
    /// members to EventArgs.
    /// </summary>
    public abstract class CheckProcessEventArgs : EventArgs
    {
        protected CheckProcessEventArgs() : base()
        {
        }
    }
    #endregion //CheckProcessEventArgs
    
    #region CheckProcessUpdateAvailable
    /// <summary>
    /// Reuses the message event with the UpdateSoftware type and resource texts, and adds the
    /// installer path from the server's version reply.
    /// </summary>
    public class CheckProcessUpdateAvailable : CheckProcessShowMessage
    {
        public string InstallerPath
        {
            get;
            private set;
        }
        public CheckProcessUpdateAvailable(string installerPath)
            : base(CheckProcessMessageType.UpdateSoftware
                , Resource.CheckProcess_UpdateAvailable_Caption
                , Resource.CheckProcess_UpdateAvailable_Text)
        {
            InstallerPath = installerPath;
        }
    }
    #endregion //CheckProcessUpdateAvailable

    #region CheckProcessStartApplication
    /// <summary>
    /// Carries no data; the handler acts on the type alone, as it does for the stop, restart and
    /// suspend events below.
    /// </summary>
    public class CheckProcessStartApplication : CheckProcessEventArgs
    {
        public CheckProcessStartApplication():base()
        {
        }
    }
    #endregion //CheckProcessStartApplication

    #region CheckProcessStopApplication
    public class CheckProcessStopApplication : CheckProcessEventArgs
    {
        public CheckProcessStopApplication():base()
        {
        }
    }
    #endregion //CheckProcessStopApplication

    #region CheckProcessRestartApplication
    public class CheckProcessRestartApplication : CheckProcessEventArgs
    {
        public CheckProcessRestartApplication() : base()
        {
        }
    }
    #endregion //CheckProcessRestartApplication

    #region CheckProcessSuspendApplication
    public class CheckProcessSuspendApplication : CheckProcessEventArgs
    {
        public CheckProcessSuspendApplication() : base()
        {
        }
    }
    #endregion //CheckProcessSuspendApplication
    
}
