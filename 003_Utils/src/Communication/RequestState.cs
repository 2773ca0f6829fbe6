/*
 * Holds the per-request data of an HTTP exchange: the request and response objects, the request
 * body bytes, a read buffer, the collected response bytes, the response stream and a LogException.
 * The getters are public but the setters are internal, so only code in this assembly fills it. The
 * constructor starts all three arrays as non-null and every reference as null.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using log4net;
using Utils.Helpers;

namespace Utils.Communication
{
    public class RequestState
    {
        /// <summary>
        /// 1048576 bytes is 1024 × 1024, and every RequestState allocates a buffer of this size as
        /// soon as it is constructed.
        /// </summary>
        public const int BUFFER_SIZE = 1048576; //1 MB

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Atributos
        byte[] _requestData;
        byte[] _bufferResponse;
        byte[] _responseData;

        HttpWebRequest _request;
        HttpWebResponse _response;

        LogException _exception;

        Stream _streamResponse = null;

        #endregion

        #region Propiedades

        public byte[] RequestData
        {
            get { return _requestData; }
            internal set { _requestData = value; }
        }
        public byte[] BufferResponse
        {
            get { return _bufferResponse; }
            internal set { _bufferResponse = value; }
        }
        public byte[] ResponseData
        {
            get { return _responseData; }
            internal set { _responseData = value; }
        }

        public HttpWebRequest Request
        {
            get { return _request; }
            internal set { _request = value; }
        }
        public HttpWebResponse Response
        {
            get { return _response; }
            internal set { _response = value; }
        }

        public LogException Exception
        {
            get { return _exception; }
            internal set { _exception = value; }
        }

        public Stream StreamResponse
        {
            get { return _streamResponse; }
            internal set { _streamResponse = value; }
        }

        #endregion


        public RequestState()
        {
            Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

            // These start as zero-length arrays rather than null, so readers can take Length
            // without a null check until real data is assigned.
            RequestData = new byte[] { };
            BufferResponse = new byte[BUFFER_SIZE];
            ResponseData = new byte[] { };

            Request = null;
            Response = null;
            Exception = null;

            StreamResponse = null;
        }
    }
}
