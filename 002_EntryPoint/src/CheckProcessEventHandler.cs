/*
 * Declares the handler signature for CheckProcess events: the sender plus a CheckProcessEventArgs
 * subclass.
 */
#region Usings
using Common.Config;
using Communication.HTTP;
using Utils.Helpers;
using Utils.JSON;
using EntryPoint.Resources;
using Utils.Communication;
using Utils.Enums;
#endregion //Usings

namespace EntryPoint
{
    public delegate void CheckProcessEventHandler(object sender, CheckProcessEventArgs e);
}
