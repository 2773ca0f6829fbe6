/*
 * Extension methods turn post data objects into JSON and back with Json.NET, and the generic
 * constraint limits them to PostDataBase types. The one-argument overloads supply default settings
 * and forward to the overloads that take settings. Serialization writes type names into the JSON.
 * On deserialization the nested binder decides which of those names may be turned back into types.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;
using Utils.JSON;

namespace Utils.Helpers
{
    public static class JsonHelper
    {
        #region Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        public static string Serialize<T>(this T xThis) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            return Serialize<T>(xThis, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, Formatting = Formatting.Indented });
        }

        public static string Serialize<T>(this T xThis, JsonSerializerSettings settings) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            string output = string.Empty;
            // Passing the runtime type rather than T makes Json.NET write the members of a derived
            // class even when T is only PostDataBase.
            output = JsonConvert.SerializeObject(xThis, xThis.GetType(), settings);
            return output;
        }

        public static T Deserialize<T>(this string xThis) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            // Type-name handling here must match the serializer's Objects setting, so that the
            // embedded type names are read back as the concrete classes.
            return Deserialize<T>(xThis, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, Formatting = Formatting.Indented, SerializationBinder = new PostDataBinder() });
        }

        public static T Deserialize<T>(this string xThis, JsonSerializerSettings settings) where T : PostDataBase
        {
            _log.LogDebug(MethodBase.GetCurrentMethod().Name);

            return JsonConvert.DeserializeObject<T>(xThis, settings);
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Resolves only the types that post data are made of: those of this assembly, Version and byte[].
        /// </summary>
        private class PostDataBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The full name is looked up in the assembly that defines PostDataBase, and
                // assemblyName plays no part in the lookup. For example, "System.IO.FileInfo" is
                // found neither there nor among the two framework types, so the exception below is
                // thrown.
                Type type = typeof(PostDataBase).Assembly.GetType(typeName) ??
                    (typeName == typeof(Version).FullName ? typeof(Version) : typeName == typeof(byte[]).FullName ? typeof(byte[]) : null);
                if (type == null)
                    throw new JsonSerializationException(string.Format("Type '{0}, {1}' is not post data", typeName, assemblyName));
                return type;
            }
        }

        #endregion Classes
    }
}
