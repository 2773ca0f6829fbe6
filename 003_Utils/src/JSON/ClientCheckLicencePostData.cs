/*
 * Post data that adds a computer key to the licence and computer fields passed to
 * ClientPostDataBase, and extends equality to that key.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using Utils.Helpers;

namespace Utils.JSON
{
    /// <summary>
    /// OptIn means only members marked JsonProperty are serialized; the object takes the
    /// CheckLicence id defined in PostDataBase.
    /// </summary>
    [JsonObject(JsonObject_ClientCheckLicencePostData, MemberSerialization = MemberSerialization.OptIn)]
    public class ClientCheckLicencePostData : ClientPostDataBase
    {
        #region Fields

        private static readonly log4net.ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Guid computerKey;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Required.Always makes Json.NET throw when this property is missing from incoming JSON or
        /// is null.
        /// </summary>
        [JsonProperty(JsonProperty_ComputerKey, Required = Required.Always)]
        public Guid ComputerKey
        {
            get { return computerKey; }
            set { computerKey = value; }
        }

        #endregion Properties

        #region Methods

        public ClientCheckLicencePostData(Guid licenceKey, string computerManufacturer, string computerModel, string computerIdentifyingNumber, Guid computerUUID, Guid computerKey)
            : base(licenceKey, computerManufacturer, computerModel, computerIdentifyingNumber, computerUUID)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);
            ComputerKey = computerKey;
        }

        public override bool Equals(object obj)
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            ClientCheckLicencePostData clcpd = obj as ClientCheckLicencePostData;
            if (clcpd == null)
                return false;

            if (ComputerKey != clcpd.ComputerKey)
                return false;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // ComputerKey is left out of the hash, so objects that differ only in their key share
            // a hash and are told apart by Equals.
            return base.GetHashCode();
        }

        #endregion Methods
    }
}
