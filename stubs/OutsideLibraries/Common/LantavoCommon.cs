// Stand-in for the outside library De.Lantavo.Common: tracing, app-settings and path helpers, event raising,
// XML files and the unit-system choice, as the DORRELOR Status code calls them.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The unit system stored in the settings.
    /// </summary>
    public enum LantavoUnitSystem
    {
        Metric,
        Imperial
    }

    /// <summary>
    /// Writes to System.Diagnostics.Trace.
    /// </summary>
    public static class LantavoTracer
    {
        public static void TraceInfo(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void TraceException(Exception exception)
        {
            Trace.TraceError(exception == null ? "(null exception)" : exception.ToString());
        }
    }

    public static class LantavoNewTools
    {
        /// <summary>
        /// Reads an app setting converted to T; the default when the reader is null or the key is
        /// missing (AppSettingsReader throws InvalidOperationException then, and also when the value
        /// can't be converted).
        /// </summary>
        public static T ReadNonEnumValue<T>(AppSettingsReader reader, string key, T defaultValue)
        {
            if (reader == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)reader.GetValue(key, typeof(T));
            }
            catch (InvalidOperationException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A rooted path stays as it is; a relative one is combined with basePath.
        /// </summary>
        public static string GetRootedPath(string path, string basePath)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.Combine(basePath, path);
        }

        /// <summary>
        /// A rooted path stays as it is; a relative one is combined with basePath, or, when basePath
        /// is null, with the given special folder (looked up on every call).
        /// </summary>
        public static string GetRootedPath(string path, string basePath, Environment.SpecialFolder folder, Environment.SpecialFolderOption option)
        {
            if (basePath == null && !Path.IsPathRooted(path))
            {
                basePath = Environment.GetFolderPath(folder, option);
            }

            return GetRootedPath(path, basePath);
        }

        public static void ClearAndAdd<T>(ICollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }

    public static class LantavoNewToolsPortable
    {
        public static void Raise<T>(EventHandler<T> handler, object sender, T args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }

    /// <summary>
    /// Reads and writes objects as XML files with XmlSerializer.
    /// </summary>
    public static class LantavoXmlManager
    {
        /// <summary>
        /// Throws when the file is missing or isn't a valid T.
        /// </summary>
        public static T DeserializeFrom<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Creates or overwrites the file.
        /// </summary>
        public static void SerializeInto<T>(string path, T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, value);
            }
        }
    }
}
