/*
 * Builds and parses a fixed UDP payload header: a 4-byte length, a 1-byte type and a 16-byte Guid,
 * optionally followed by body bytes that a subclass passes in. Outgoing payloads use the type
 * constructor, which assigns a new Guid, and are serialized through Payload, which calls Encode on
 * every read. Incoming bytes go through Factory, which reads the type byte and hands the whole
 * array to the matching subclass. The byte-array constructor runs Decode, which reads only the
 * header, so any body parsing is left to overrides.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using log4net;
using Utils;
using Utils.Helpers;

namespace Communication.UDP.Protocol
{
    internal abstract class PayloadBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal const int GuidSize = 16;
        /// <summary>
        /// The header is 4 + 1 + 16 = 21 bytes, which is also the smallest encoded length.
        /// </summary>
        internal const int BaseSize = sizeof(int) + sizeof(byte) + GuidSize; // Length + Type + Guid

        #region Properties

        private int _Length;
        internal int Length
        {
            get { return this._Length; }
            private set { this._Length = value; }
        }

        private PayloadType _Type;
        internal PayloadType Type
        {
            get { return this._Type; }
            private set { this._Type = value; }
        }

        private Guid _Guid;
        internal Guid Guid
        {
            get { return this._Guid; }
            private set { this._Guid = value; }   
        }

        internal byte[] Payload
        {
            get
            {
                Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
                // Each read recomputes Length and allocates a fresh array.
                return this.Encode();
            }
        }

        #endregion

        internal PayloadBase(PayloadType type)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            this.Type = type;
            this.Guid = Guid.NewGuid();
        }

        internal PayloadBase(byte[] data)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            // Decode is virtual, so a subclass override runs here, before the subclass constructor
            // body and its field initializers.
            this.Decode(data);
        }

        internal static PayloadBase Factory(byte[] data)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            PayloadBase result = null;
            try
            {
                // The type byte follows the 4-byte length, at index 4. A null array or one shorter
                // than 5 bytes throws, and the catch below logs it and returns null.
                var type = (PayloadType)data[sizeof(int)];
                switch (type)
                {
                    case PayloadType.Ack:
                        result = new PayloadAck(data);
                        break;
                    case PayloadType.Message:
                        result = new PayloadMessage(data);
                        break;
                    case PayloadType.Ping:
                        result = new PayloadPing(data);
                        break;
                    // An unrecognised type leaves result null, so callers must handle a null
                    // return.
                    default:
                        if (Debugger.IsAttached) Debugger.Break();
                        Log4NetHelper.LogInfo(_log, string.Format("Unknow message Type = {0}", type));
                        break;
                }
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached) Debugger.Break();

                // A non-LogException is wrapped so the logger always receives a LogException.
                var logException = e as LogException ?? new LogException(e);
                Log4NetHelper.LogError(_log, MethodBase.GetCurrentMethod().Name, logException);
            }

            return result;
        }

        internal virtual byte[] Encode(byte[] data = null)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // For example, a 10-byte body gives Length 21 + 10 = 31, and no body gives 21.
            this.Length = BaseSize + (data != null ? data.Length : 0);

            var resultArray = new byte[this.Length];
            int totalLenDataCopied = 0;

            // Length
            var lenDataArray = BitConverter.GetBytes(this.Length);
            Array.Copy(lenDataArray, 0, resultArray, totalLenDataCopied, lenDataArray.Length);
            totalLenDataCopied += lenDataArray.Length;

            // Type
            var typeDataArray = BitConverter.GetBytes((short)(byte)this.Type);
            // BitConverter produces a two-byte short, but only its first byte is copied. On
            // little-endian hosts, that byte holds the type value.
            Array.Copy(typeDataArray, 0, resultArray, totalLenDataCopied, sizeof(byte));
            totalLenDataCopied += sizeof(byte);

            // Guid
            byte[] guidDataArray = this.Guid.ToByteArray();
            Array.Copy(guidDataArray, 0, resultArray, totalLenDataCopied, guidDataArray.Length);
            totalLenDataCopied += guidDataArray.Length;

            if (data != null)
                Array.Copy(data, 0, resultArray, totalLenDataCopied, data.Length);

            return resultArray;
        }

        internal virtual void Decode(byte[] data)
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
            int lenDataCopied = 0;

            // Length is taken as written in the bytes and is not compared with data.Length.
            this.Length = BitConverter.ToInt32(data, lenDataCopied);
            lenDataCopied += sizeof(int);

            this.Type = (PayloadType)data[lenDataCopied];
            lenDataCopied += sizeof(byte);

            var guidSizeArray = new byte[PayloadBase.GuidSize];
            // The Guid bytes sit at offsets 5 through 20.
            Array.Copy(data, lenDataCopied, guidSizeArray, 0, PayloadBase.GuidSize);
            this.Guid = new Guid(guidSizeArray);
            lenDataCopied += PayloadBase.GuidSize;
        }
    }
}
