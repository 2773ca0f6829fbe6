using System;
using System.Collections.Generic;
using Utils.Attributes;
using System.Reflection;
using Utils.JSON;
using log4net;

namespace Utils.Helpers
{
    public static class EnumHelper
    {
        #region Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both caches are keyed by enum type and are read and written only under _oSync.
        /// </summary>
        private static Dictionary<Type, Dictionary<System.Enum, StringValueAttribute>> _stringValues = new Dictionary<Type, Dictionary<System.Enum, StringValueAttribute>>();
        private static Dictionary<Type, Dictionary<string, System.Enum>> _enumValues = new Dictionary<Type, Dictionary<string, System.Enum>>();
        private static readonly object _oSync = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Retourne la valeur de l'enum.
        /// </summary>
        public static string StringValue<T>(this T xThis)
            where T : struct, IComparable, IFormattable, IConvertible

        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = null;

            Type enumType = xThis.GetType();
            // The constraints admit any struct, not only enums; Enum.ToObject throws for a type
            // that is not an enum.
            System.Enum value = (System.Enum)System.Enum.ToObject(enumType, xThis);

            bool search = true;

            // The caches are shared by all threads
            lock (_oSync)
            {
                // Check first in our cached results...
                if (_stringValues.ContainsKey(enumType))
                {
                    if (_stringValues[enumType].ContainsKey(value))
                    {
                        output = _stringValues[enumType][value].Value;
                        search = false;
                    }
                }

                // If not found, search for it in all dictionary (expensive)
                if (search)
                {
                    // Look for our 'StringValueAttribute' in the field's custom attributes
                    FieldInfo fi = enumType.GetField(xThis.ToString());
                    // A value with no named member, such as combined flags, has no field and no string value
                    StringValueAttribute[] attrs = fi == null ? new StringValueAttribute[0] : fi.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
                    if (attrs.Length > 0)
                    {
                        if (!_stringValues.ContainsKey(enumType))
                            _stringValues[enumType] = new Dictionary<System.Enum, StringValueAttribute>();
                        // Add cannot meet a duplicate here, since this runs only after a cache
                        // miss under the same lock.
                        _stringValues[enumType].Add(value, attrs[0]);
                        output = attrs[0].Value;
                    }
                }
            }

            return output;
        }
        
        /// <summary>
        /// Retourne la valeur de l'enum.
        /// </summary>
        public static T EnumValue<T>(this string xThis)
            where T : struct, IComparable, IFormattable, IConvertible
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            T output = (T)Activator.CreateInstance(typeof(T));

            Type enumType = typeof(T);

            bool search = true;

            lock (_oSync)
            {
                if (!string.IsNullOrWhiteSpace(xThis))
                {
                    // Check first in our cached results...
                    if (_enumValues.ContainsKey(enumType))
                    {
                        if (_enumValues[enumType].ContainsKey(xThis))
                        {
                            // The cache stores a boxed Enum, which ToObject converts back to T.
                            output = (T)System.Enum.ToObject(enumType, _enumValues[enumType][xThis]);
                            search = false;
                        }
                    }

                    // If not found, search for it in all dictionary (expensive)
                    if (search)
                    {
                        // Look for our string value associated with fields in this enum
                        FieldInfo[] fis = enumType.GetFields();

                        foreach (FieldInfo fi in fis)
                        {
                            // Check for our custom attribute
                            StringValueAttribute[] attrs = fi.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
                            if (attrs.Length > 0)
                            {
                                // Check if value correspond
                                if (attrs[0].Value == xThis)
                                {
                                    // We have a winner!
                                    output = (T)fi.GetValue(null);
                                    if (!_enumValues.ContainsKey(enumType))
                                        _enumValues[enumType] = new Dictionary<string, System.Enum>();
                                    _enumValues[enumType].Add(attrs[0].Value, System.Enum.ToObject(enumType, output) as System.Enum);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return output;
        }

        #endregion Methods
    }
}
