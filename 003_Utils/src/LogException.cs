/*
 * Wraps a caught exception in OriginalException and adds a settable Logged flag that starts false.
 * The base Exception's InnerException and Message keep their defaults, so the details are only in
 * OriginalException.
 */
namespace Utils
{
    public class LogException : System.Exception
    {
        #region Atributos
        private bool _logged = false;
        private System.Exception _originalException = null;
        #endregion

        #region Propiedades
        public bool Logged
        {
            get { return _logged; }
            set { _logged = value; }
        }
        public System.Exception OriginalException
        {
            get { return _originalException; }
            set { _originalException = value; }
        }
        #endregion


        public LogException(System.Exception ex)
        {
            OriginalException = ex;
        }
    }
}
