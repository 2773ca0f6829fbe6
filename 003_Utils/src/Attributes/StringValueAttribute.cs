/*
 * Attribute that carries one string, fixed by its constructor and exposed read-only through Value;
 * each construction writes a debug log entry.
 */
using log4net;
using System;
using System.Reflection;

namespace Utils.Attributes
{
  public class StringValueAttribute : Attribute
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private string _value;

    public StringValueAttribute(string value)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      _value = value;
    }

    public string Value
    {
      get
      {
        return _value;
      }
    }
  }
}
