/*
 * JSON model of one configuration change made of key, value, operation and file, serialized
 * opt-in. Key, Operation and File are required, and Value may be null. Equality compares all four
 * fields; == and != settle null cases by reference before calling Equals. Every operator, Equals
 * and GetHashCode call writes a debug log entry.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace Utils.JSON
{
  [JsonObject(PostDataBase.JsonObject_UpdateConfig, MemberSerialization = MemberSerialization.OptIn)]
  public class UpdateConfig
  {
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static bool operator ==(UpdateConfig a, UpdateConfig b)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      bool isEqual = false;
      // The object casts compare references, so these checks never re-enter this operator: two
      // nulls are equal, exactly one null is unequal, and two non-null values fall through to
      // Equals.
      if ((object)a == null && (object)b == null)
        isEqual = true;
      else if ((object)a == null && (object)b != null)
        isEqual = false;
      else if ((object)a != null && (object)b == null)
        isEqual = false;
      else
        isEqual = a.Equals(b);

      return isEqual;
    }

    public static bool operator !=(UpdateConfig a, UpdateConfig b)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      // Mirrors == case by case instead of negating its result, so both operators must be changed
      // together.
      bool isNotEqual = true;
      if ((object)a == null && (object)b == null)
        isNotEqual = false;
      else if ((object)a == null && (object)b != null)
        isNotEqual = true;
      else if ((object)a != null && (object)b == null)
        isNotEqual = true;
      else
        isNotEqual = !a.Equals(b);

      return isNotEqual;
    }

    private string _key;
    /// <summary>
    /// Required.Always makes Json.NET reject input where Key is missing or null; Value uses
    /// AllowNull, so it must be present but may be null.
    /// </summary>
    [JsonProperty(PostDataBase.JsonProperty_UpdateConfig_Key, Required = Required.Always)]
    public string Key
    {
      get { return _key; }
      set { _key = value; }
    }

    private string _value;
    [JsonProperty(PostDataBase.JsonProperty_UpdateConfig_Value, Required = Required.AllowNull)]
    public string Value
    {
      get { return _value; }
      set { _value = value; }
    }

    private UpdateConfigOperation _operation;
    [JsonProperty(PostDataBase.JsonProperty_UpdateConfig_Operation, Required = Required.Always)]
    public UpdateConfigOperation Operation
    {
      get { return _operation; }
      set { _operation = value; }
    }

    private string _file;
    [JsonProperty(PostDataBase.JsonProperty_UpdateConfig_File, Required = Required.Always)]
    public string File
    {
      get { return _file; }
      set { _file = value; }
    }

    public UpdateConfig()
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);
    }

    public override bool Equals(object obj)
    {
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      UpdateConfig other = obj as UpdateConfig;
      // This is the overloaded ==; with null as its second argument it returns through its
      // reference checks, so Equals is not called again.
      if (other == null)
        return false;

      // String == compares ordinally and case-sensitively, and two null strings count as equal.
      if (Key != other.Key)
        return false;
      else if (Value != other.Value)
        return false;
      else if (Operation != other.Operation)
        return false;
      else if (File != other.File)
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      // Value and File are left out of the hash, so settings that differ only there share a hash
      // code but still compare unequal.
      Helpers.Log4NetHelper.LogDebug(_log, MethodBase.GetCurrentMethod().Name);

      // From the fields that Equals compares, so equal settings hash equally.
      return (Key == null ? 0 : Key.GetHashCode()) ^ Operation.GetHashCode();
    }
  }
}
