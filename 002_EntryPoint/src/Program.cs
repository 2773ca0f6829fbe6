/*
 * Starts the console program by configuring log4net, taking the logging switches from CfgManager,
 * then printing each CheckProcess event as it arrives. Main blocks on _stopped until one of two
 * things sets it: a background thread that reads a line from the console, or the handler when a
 * stop event arrives. Whichever comes first ends Main.
 */
#region Usings
using System;
using System.Reflection;
using System.Threading;
using Common.Config;
using Utils.Helpers;
#endregion //Usings

namespace EntryPoint
{
    /// <summary>
    /// Console start of the program: runs the licence and version check and writes its events.
    /// </summary>
    public static class Program
    {
        #region Constants
        /// <summary>
        /// The logger is named after the declaring type, so log4net filters apply per class.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion //Constants

        #region Fields
        private static readonly ManualResetEvent _stopped = new ManualResetEvent(false);
        #endregion //Fields

        public static void Main(string[] args)
        {
            // Logging is configured before anything logs, including the CfgManager constructor
            // that runs on the next line.
            log4net.Config.XmlConfigurator.Configure();
            // CfgManager.Instance is created first: ActiveLog and DebugInfo read through it.
            Log4NetHelper.ActiveLog = CfgManager.Instance != null && CfgManager.ActiveLog;
            Log4NetHelper.DebugInfo = CfgManager.DebugInfo;
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            // Reading CheckProcess.Instance here is what brings the check process into use; the
            // handler runs on whatever thread raises the event.
            CheckProcess.Instance.CheckProcessEvent += OnCheckProcessEvent;
            Console.WriteLine("Licence check started; press Enter to quit.");

            // It is a background thread, so a pending ReadLine does not keep the process alive
            // once Main returns after a stop event.
            Thread input = new Thread(() => { Console.ReadLine(); _stopped.Set(); }) { IsBackground = true };
            input.Start();
            _stopped.WaitOne();
            // CheckProcess is not disposed: after Stop application its request goes on on its own thread.
        }

        #region Events management
        /// <summary>
        /// The event type decides the output, and CheckProcessShowMessage is tested first. The
        /// installer path is printed only for an update event that is also a
        /// CheckProcessShowMessage, because that test sits inside the message branch.
        /// </summary>
        private static void OnCheckProcessEvent(object sender, CheckProcessEventArgs e)
        {
            Log4NetHelper.LogDebug(_log, MethodInfo.GetCurrentMethod().Name);

            if (e is CheckProcessShowMessage)
            {
                CheckProcessShowMessage message = e as CheckProcessShowMessage;
                Console.WriteLine("{0}: {1} - {2}", message.Type, message.Caption, message.Text);
                if (e is CheckProcessUpdateAvailable)
                    Console.WriteLine("Installer: {0}", (e as CheckProcessUpdateAvailable).InstallerPath);
            }
            else if (e is CheckProcessStartApplication)
                Console.WriteLine("Start application");
            else if (e is CheckProcessSuspendApplication)
                Console.WriteLine("Suspend application");
            else if (e is CheckProcessRestartApplication)
                Console.WriteLine("Restart application");
            else if (e is CheckProcessStopApplication)
            {
                Console.WriteLine("Stop application");
                // This releases the WaitOne in Main, so a stop event from the server ends the
                // program just as Enter does.
                _stopped.Set();
            }
        }
        #endregion //Events management
    }
}
