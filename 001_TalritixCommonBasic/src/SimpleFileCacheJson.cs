/*
 * Uses the same cache scheme as the XML version and shares its temp folder, but writes key.json
 * files with System.Text.Json. Files expire by their last write time, and Put replaces any earlier
 * entry for the key.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Talritix.Common.Basic
{
   /// <summary>Serializes in a readable way, and deserializes references.</summary>
   public static class SimpleFileCacheJson
   {
      private static DirectoryInfo _cacheDir;
      private static DirectoryInfo CacheDir
      {
         get
         {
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
         using (var stream = new FileStream(Path.Combine(CacheDir.FullName, key + ".json"), FileMode.Create, FileAccess.Write))
         {
            JsonSerializer.Serialize(stream, value, options);
         }
      }

      /// <summary>
      /// Preserve writes $id/$ref metadata so that shared references and cycles round-trip, and Get
      /// reads with the same options to resolve them. As a static field initializer, it is set
      /// before Put or Get can use it, despite where it sits in the source.
      /// </summary>
      private static readonly JsonSerializerOptions options = new JsonSerializerOptions
      {
         WriteIndented = true,
         ReferenceHandler = ReferenceHandler.Preserve,
      };

      public static T Get<T>(string key, int expireMinutes) where T : class
      {
         var f    = Path.Combine(CacheDir.FullName, key + ".json");
         var info = new FileInfo(f);
         if (!info.Exists)
            return null;

         // Age is measured against the file's last write time in local time, and anything older
         // than expireMinutes gives null.
         if (DateTime.Now.Subtract(info.LastWriteTime).TotalMinutes > expireMinutes)
            return null;

         using (var stream = new FileStream(f, FileMode.Open, FileAccess.Read))
         {
            return JsonSerializer.Deserialize<T>(stream, options);
         }
      }
   }
}
