/*
 * Stores objects as XML files named after their key in a folder under the system temp path. It
 * reads them back only while the file's last write time is within the given number of minutes. Put
 * overwrites any earlier file for the key, and Get returns null when the file is missing or
 * expired.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Talritix.Common.Basic
{
    public static class SimpleFileCache
    {
        private static DirectoryInfo _cacheDir;
        private static DirectoryInfo CacheDir 
        { 
            get 
            { 
                // Resolved once and created if absent; later calls reuse the cached DirectoryInfo.
                if (_cacheDir == null)
                {
                    _cacheDir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "_simple_cache"));
                    if (!_cacheDir.Exists)
                        _cacheDir.Create();
                }
                return _cacheDir; 
            } 
        }

        public static void Put<T>(string key, T value) where T : class
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (var writer = new FileStream(Path.Combine(CacheDir.FullName, key + ".xml"), FileMode.Create, FileAccess.Write))
            {
                xs.Serialize(writer, value);
            }
        }

        public static T Get<T>(string key, int expireMinutes) where T : class
        {
            var f = Path.Combine(CacheDir.FullName, key + ".xml");
            var info = new FileInfo(f);
            if (!info.Exists)
                return null;

            // E.g. with expireMinutes 10, a file written 12 minutes ago returns null without being
            // read.
            if (DateTime.Now.Subtract(info.LastWriteTime).TotalMinutes > expireMinutes)
                return null;

            var xs = new XmlSerializer(typeof(T));
            using (var reader = new FileStream(f, FileMode.Open, FileAccess.Read))
            {
                return (T)xs.Deserialize(reader);
            }
        }
    }
}
