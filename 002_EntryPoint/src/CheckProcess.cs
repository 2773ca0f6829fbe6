/*
 * Runs a repeating background check of the application's licence against a server and tells the
 * host what to do through CheckProcessEvent. One instance, built on first access to Instance, owns
 * a one-shot timer whose callback advances a status state machine and sends the HTTP request for
 * the new status. Each reply reaches RequestCallback, which raises start, stop, suspend, restart,
 * message or update events, moves the status on and sends the next request at once. The optional
 * connect, the licence check and the version check therefore run as one chain. An error sends the
 * chain back to Start and rearms the timer after five minutes, and a finished chain rearms it
 * after one hour.
 */
#region Usings
using System;
using System.Threading;
using Common.Config;
using Communication.HTTP;
using Utils.Helpers;
using Utils.JSON;
using EntryPoint.Resources;
using Utils.Communication;
using System.Reflection;
using Utils.Enums;
#endregion //Usings

namespace EntryPoint
{
    public class CheckProcess : IDisposable
    {
        #region Constants
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion //Constants

        #region Fields
        /// <summary>
        /// Created lazily by Instance; the constructor is protected, so Instance is the only
        /// creation path in this code.
        /// </summary>
        protected static CheckProcess _instance;
        /// <summary>
        /// Guards creation of _instance and also serialises SendRequests, so the timer thread and
        /// response callbacks never build requests at the same time.
        /// </summary>
        protected static object _oSync = new object();
        /// <summary>
        /// One-shot timer: every Change call uses an infinite period, so it fires once per arming
        /// and SendRequests rearms it.
        /// </summary>
        private Timer _checkTimer = null;
        /// <summary>
        /// Current step of the check cycle; it starts at Start, so the first timer tick turns it
        /// into Connect or CheckLicence.
        /// </summary>
        private CheckProcessStatus _status = CheckProcessStatus.Start;

        /// <summary>
        /// Requests in flight. RequestCallback finds out which one answered by comparing the sender
        /// with these references, so a field must still hold its request when the reply arrives.
        /// </summary>
        private HttpConnectRequest _requestConnect = null;
        private HttpCheckLicenceRequest _requestCheckLicence = null;
        private HttpCheckVersionRequest _requestCheckVersion = null;
        #endregion //Fields

        #region Properties
        public static CheckProcess Instance
        {
            get
            {
                // The null check and the creation both run under the lock, so two threads reading
                // Instance at once cannot create two instances and two timers.
                lock (_oSync)
                {
                    if (_instance == null)
                        _instance = new CheckProcess();
                }
                return _instance;
            }
        }
        #endregion //Properties

        #region Events
        /// <summary>
        /// Raised only from RequestCallback, so handlers run on whatever thread delivers the HTTP
        /// reply; the runtime type of the args says what to do.
        /// </summary>
        public event CheckProcessEventHandler CheckProcessEvent;
        #endregion //Events

        #region Constructor
        protected CheckProcess() : base()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name );
            // Initialize arms the timer with zero delay, so the first check starts as soon as the
            // instance exists; an event raised before any handler is attached finds
            // CheckProcessEvent null and is dropped.
            Initialize();
        }
        #endregion //Constructor

        #region Events management
        private void RaiseCheckProcessEvent(CheckProcessEventArgs e)
        {
            if ( CheckProcessEvent != null )
                CheckProcessEvent( this, e );
        }
        #endregion //Events management
        
        #region Initialization management
        private void Initialize()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name );

            // No due time is given here, so the timer stays idle until TimerStartNow arms it.
            _checkTimer = new Timer(CheckTimerCallback);
            TimerStartNow();
        }
        #endregion //Initialization management

        #region Check timer management
        private void TimerStartNow()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            // A zero due time with an infinite period fires the callback exactly once, right away,
            // on a thread-pool thread.
            if (!_checkTimer.Change(TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(Timeout.Infinite)))
                Log4NetHelper.LogError( _log, "Can't start CheckTimer now !");
        }

        private void TimerStartDelayed()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            // SendRequests only sees Start after UpdateStatus has turned an error status back into
            // Start, so this five-minute delay is the retry wait after a failed step.
            if (!_checkTimer.Change(TimeSpan.FromMinutes(5), TimeSpan.FromMilliseconds(Timeout.Infinite)))
                Log4NetHelper.LogError( _log, "Can't start CheckTimer delayed");
        }

        private void TimerRestart()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            // One-hour wait, used once a full cycle has reached CheckedVersion and UpdateStatus
            // has turned it into Restart.
            if (!_checkTimer.Change(TimeSpan.FromHours(1), TimeSpan.FromMilliseconds(Timeout.Infinite)))
                Log4NetHelper.LogError( _log, "Can't restart CheckTimer");
        }

        private void TimerSuspend()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            // Disarms the timer while a request is out; from here on, the next step is driven by
            // RequestCallback, not by the timer.
            if (!_checkTimer.Change(Timeout.Infinite, Timeout.Infinite))
            Log4NetHelper.LogError( _log, "Can't suspend CheckTimer");
        }

        private void SendRequests()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            lock ( _oSync )
            {
                // Acts on the status UpdateStatus has just set. Start and Restart only rearm the
                // timer, while each check status disarms it and sends exactly one request.
                switch (_status)
                {
                    case CheckProcessStatus.Start:
                        TimerStartDelayed();
                        break;
                    case CheckProcessStatus.Restart:
                        TimerRestart();
                        break;
                    case CheckProcessStatus.Connect:
                        TimerSuspend();
                        _requestConnect = new HttpConnectRequest();
                        _requestConnect.Send(RequestCallback);
                        // Marking the step as in progress lets SetErrorStatus map a failure of
                        // this request to ConnectError.
                        _status = CheckProcessStatus.Connecting;
                        break;
                    case CheckProcessStatus.CheckLicence:
                        TimerSuspend();
                        _requestCheckLicence = new HttpCheckLicenceRequest();
                        _requestCheckLicence.Send(RequestCallback);
                        _status = CheckProcessStatus.CheckingLicence;
                        break;
                    case CheckProcessStatus.CheckVersion:
                        TimerSuspend();
                        _requestCheckVersion = new HttpCheckVersionRequest();
                        _requestCheckVersion.Send(RequestCallback);
                        break;
                    default:
                        // Any other status is unexpected here; the code only breaks into an
                        // attached debugger and leaves the timer as it was.
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                        break;
                }
            }
        }

        #endregion //Check timer management

        #region Request managment
        /// <summary>
        /// Timer tick. UpdateStatus runs first so that SendRequests acts on the new step, and
        /// ResetRequests disposes the previous requests before new ones are created.
        /// </summary>
        private void CheckTimerCallback(object state)
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
            UpdateStatus();
            ResetRequests();
            SendRequests();
        }

        private void RequestCallback(HttpRequestBase sender, HttpWebEventArgs e)
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 
      
            // Start and Restart mean no request should be pending, so a reply arriving then is
            // ignored; this test relies on the declaration order of CheckProcessStatus.
            if ( _status > CheckProcessStatus.Restart )
            {
                if (e.Exception == null)
                {
                    // Only a response-stream completion is handled; other successful args change
                    // no status and send nothing.
                    if (e is HttpReadResponseStreamEventArgs)
                    {
                        // Any readable server reply, even an error reply, counts as contact and
                        // restarts the offline allowance checked in the WebException branch.
                        CfgManager.LastServerCommunication = DateTime.Now;
                        HttpReadResponseStreamEventArgs httpEventArgs = e as HttpReadResponseStreamEventArgs;
                        
                        if (httpEventArgs.PostData is ServerErrorPostData)
                        {
                            ServerErrorPostData serverErrorPostData = httpEventArgs.PostData as ServerErrorPostData;
                            // The listed codes only show the server's own message as information;
                            // the status still becomes an error status below, so the chain
                            // restarts from Start after five minutes.
                            switch (serverErrorPostData.Code)
                            {
                                case ServerErrorCode.NotIdentifiedUser:
                                case ServerErrorCode.TooManyTentative:
                                case ServerErrorCode.NotIdentifiedComputer:
                                case ServerErrorCode.BadVersion:
                                case ServerErrorCode.BadDllHash:
                                case ServerErrorCode.BadArguments:
                                    
                                    //La licence et le soft sont corrects
                                    //Donc si on a une erreur retourner par le serveur dans sa réponse c'est qu'il rencontre un problème exterieur
                                    //Il faudra lui laisser du temps pour se remettre sur patte
                                    RaiseCheckProcessEvent(new CheckProcessShowMessage(
                                        CheckProcessMessageType.Information
                                        , Resource.CheckProcess_Error_Caption
                                        , serverErrorPostData.Message));
                                    break;
                                case ServerErrorCode.BadComputerKey:
                                    // Clearing the key makes the next UpdateStatus on Start choose
                                    // Connect instead of CheckLicence, so the computer connects
                                    // again.
                                    CfgManager.AesCryptoKey = null;
                                    break;
                                default:
                                    if (System.Diagnostics.Debugger.IsAttached)
                                        System.Diagnostics.Debugger.Break();
                                    break;
                            }
                            SetErrorStatus();
                        }
                        else if ((_requestConnect != null) && (_requestConnect == sender))
                        {
                            // Nothing is read from the connect reply; reaching Connected lets
                            // UpdateStatus move straight on to CheckLicence.
                            _status = CheckProcessStatus.Connected;
                        }
                        else if ((_requestCheckLicence != null) && (_requestCheckLicence == sender))
                        {
                            ServerCheckLicencePostData serverCheckLicencePostData = httpEventArgs.PostData as ServerCheckLicencePostData;

                            // Status is read as bit flags, tested in the order 0x01, 0x02, 0x08,
                            // 0x04. Every set bit raises its events, and the last matching block
                            // decides the status. For example, 0x03 raises start plus the
                            // near-expiry warning and ends at CheckedLicence, while 0x05 raises
                            // start, then the too-many-computers error and stop, and ends at
                            // CheckLicenceError. If none of the four bits is set, the status is
                            // left unchanged.
                            if ((((int)serverCheckLicencePostData.Status) & 0x01) == 0x01)
                            {
                                RaiseCheckProcessEvent(new CheckProcessStartApplication());

                                _status = CheckProcessStatus.CheckedLicence;
                            }
                            if ((((int)serverCheckLicencePostData.Status) & (int)0x02) == 0x02)
                            {
                                RaiseCheckProcessEvent(new CheckProcessShowMessage(
                                    CheckProcessMessageType.Warning
                                    , Resource.CheckProcess_LicenceAlmostExpired_Caption
                                    , Resource.CheckProcess_LicenceAlmostExpired_Text));

                                _status = CheckProcessStatus.CheckedLicence;
                            }
                            if ((((int)serverCheckLicencePostData.Status) & 0x08) == 0x08)
                            {
                                RaiseCheckProcessEvent(new CheckProcessShowMessage(
                                    CheckProcessMessageType.Error
                                    , Resource.CheckProcess_LicenceExpired_Caption
                                    , Resource.CheckProcess_LicenceExpired_Text));
                                RaiseCheckProcessEvent(new CheckProcessStopApplication());

                                _status = CheckProcessStatus.CheckLicenceError;
                            }
                            if ((((int)serverCheckLicencePostData.Status) & 0x04 ) == 0x04)
                            {
                                RaiseCheckProcessEvent(new CheckProcessShowMessage(
                                    CheckProcessMessageType.Error
                                    , Resource.CheckProcess_TooManyComputers_Caption
                                    , Resource.CheckProcess_TooManyComputers_Text));
                                RaiseCheckProcessEvent(new CheckProcessStopApplication());

                                _status = CheckProcessStatus.CheckLicenceError;
                            }
                        }
                        else if ((_requestCheckVersion != null) && (_requestCheckVersion == sender))
                        {
                            #region Check for software update
                            // PostData is cast to both update types. A software update reports the
                            // installer path, and a config update with at least one app setting
                            // asks for a restart. Either way the step counts as CheckedVersion.
                            ServerUpdateSoftwarePostData serverUpdateSoftwarePostData = httpEventArgs.PostData as ServerUpdateSoftwarePostData;
                            if (serverUpdateSoftwarePostData != null)
                            {
                                RaiseCheckProcessEvent(new CheckProcessUpdateAvailable(serverUpdateSoftwarePostData.InstallerPath));
                            }
                            #endregion //Check for software update

                            #region Check for config update
                            ServerUpdateConfigPostData serverUpdateConfigPostData = httpEventArgs.PostData as ServerUpdateConfigPostData;
                            if (serverUpdateConfigPostData != null && serverUpdateConfigPostData.AppSettings != null && serverUpdateConfigPostData.AppSettings.Count > 0)
                            {
                                RaiseCheckProcessEvent(new CheckProcessRestartApplication());
                            }
                            #endregion //Check for config update

                            _status = CheckProcessStatus.CheckedVersion;
                        }
                        // Advances the chain from the reply itself. Connected leads to a licence
                        // request, CheckedLicence to a version request, CheckedVersion to Restart
                        // and the one-hour timer, and any error status to Start and the
                        // five-minute timer.
                        UpdateStatus();
                        SendRequests();
                    }
                }
                else
                {
                    // A network failure is tolerated for NbDaysWithoutServerCommunication days
                    // after the last server reply.
                    if (e.Exception.OriginalException is System.Net.WebException)
                    {
                        // Compared with midnight today. Suppose 3 days are allowed: a last reply
                        // at noon four days ago gives noon yesterday, which is earlier, so the
                        // application is suspended. A last reply at noon three days ago gives noon
                        // today, which is not earlier, so the application starts.
                        if (CfgManager.LastServerCommunication.AddDays(CfgManager.NbDaysWithoutServerCommunication) < DateTime.Now.Date)
                        {
                            RaiseCheckProcessEvent(new CheckProcessShowMessage(
                                        CheckProcessMessageType.Information
                                        , Resource.CheckProcess_ServerUnavailable_Caption
                                        , Resource.CheckProcess_ServerUnavailable_Text));
                            RaiseCheckProcessEvent(new CheckProcessSuspendApplication());
                        }
                        else
                        {
                            RaiseCheckProcessEvent(new CheckProcessStartApplication());
                        }
                    }
                    else
                    {
                        // A failure other than a network one is only logged; the status still
                        // drops to an error below.
                        Log4NetHelper.LogError( _log, MethodInfo.GetCurrentMethod().Name, e.Exception );
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }

                    // Every failure takes the same recovery path: error status, back to Start,
                    // then a five-minute retry.
                    SetErrorStatus();
                    UpdateStatus();
                    SendRequests();
                }
            }
            else
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }
        }
        #endregion //Request managment

        #region Status management
        /// <summary>
        /// Maps the current step, whether about to send or waiting for a reply, to that step's
        /// error status; any other status is left unchanged.
        /// </summary>
        private void SetErrorStatus()
        {
            switch (_status)
            {
                case CheckProcessStatus.Connect:
                case CheckProcessStatus.Connecting:
                    _status = CheckProcessStatus.ConnectError;
                    break;
                case CheckProcessStatus.CheckLicence:
                case CheckProcessStatus.CheckingLicence:
                    _status = CheckProcessStatus.CheckLicenceError;
                    break;
                case CheckProcessStatus.CheckVersion:
                case CheckProcessStatus.CheckingVersion:
                    _status = CheckProcessStatus.CheckVersionError;
                    break;
                default:
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    break;
            }
        }
        /// <summary>
        /// Moves the state machine one step. Start picks Connect when the computer key is empty or
        /// the AES key is null, otherwise CheckLicence. Each finished step advances to the next,
        /// every error status returns to Start, and statuses not listed are left unchanged.
        /// </summary>
        private void UpdateStatus()
        {
            switch (_status)
            {
                case CheckProcessStatus.Start:
                    _status = ((CfgManager.ComputerKey == Guid.Empty) || (CfgManager.AesCryptoKey == null)) ? CheckProcessStatus.Connect : CheckProcessStatus.CheckLicence;
                    break;
                case CheckProcessStatus.Connected:
                    _status = CheckProcessStatus.CheckLicence;
                    break;
                case CheckProcessStatus.CheckedLicence:
                    _status = CheckProcessStatus.CheckVersion;
                    break;
                case CheckProcessStatus.CheckedVersion:
                    _status = CheckProcessStatus.Restart;
                    break;
                case CheckProcessStatus.ConnectError:
                case CheckProcessStatus.CheckLicenceError:
                case CheckProcessStatus.CheckVersionError:
                    _status = CheckProcessStatus.Start;
                    break;
                default:
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    break;

            }
        }

        #endregion //Status management
        
        #region IDisposable
        /// <summary>
        /// Disposes the timer first so that no new tick is scheduled, then disposes any requests
        /// still held.
        /// </summary>
        public void Dispose()
        {
            Log4NetHelper.LogDebug( _log, MethodInfo.GetCurrentMethod().Name ); 

            if (_checkTimer != null)
            {
                _checkTimer.Dispose();
                _checkTimer = null;
            }

            ResetRequests();
        }

        /// <summary>
        /// Disposes and clears each held request; the null checks let it run with nothing pending
        /// and again after Dispose.
        /// </summary>
        private void ResetRequests()
        {
            if (_requestConnect != null)
            {
                _requestConnect.Dispose();
                _requestConnect = null;
            }
            if (_requestCheckLicence != null)
            {
                _requestCheckLicence.Dispose();
                _requestCheckLicence = null;
            }
            if (_requestCheckVersion != null)
            {
                _requestCheckVersion.Dispose();
                _requestCheckVersion = null;
            }
        }
        #endregion //IDisposable
    }
}
