namespace RALRIRO.Carbon.Shared
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Garden-variety utility methods called from many places.
    /// </summary>
    public static class CommonUtil
    {
        /// <summary>
        /// Check on null or Empty string.
        /// </summary>
        /// <param name="value">String to check.</param>
        /// <returns>Checked string, or null if the supplied string was null or empty.</returns>
        public static string Reduce(string value)
        {
            // Callers can test a single null instead of both null and empty; an empty string comes
            // back as null.
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// Read string lines, used as an IEnumerable one at a time.
        /// This is a lazy read, save it to a list if you need to hang around.
        /// </summary>
        /// <param name="source">String containing the lines of text to yield.</param>
        /// <returns>IEnumerable string, one for each line.</returns>
        public static IEnumerable<string> ReadStringLines(string source)
        {
            // Because this is an iterator, the reader is created only when enumeration starts and
            // is disposed when enumeration ends or the enumerator is disposed.
            using (var reader = new StringReader(source))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    yield return line;
                    line = reader.ReadLine();
                }
            }
        }

        /// <summary>
        /// Substitute invalid file name characters (other than backslash) with the replacement string.
        /// </summary>
        /// <param name="filename">File name to check, can include backslashes.</param>
        /// <param name="replace">Replacement string to use.</param>
        /// <returns>String, which is now compatible with a simple file name.</returns>
        public static string SafeFilename(string filename, string replace = "_")
        {
            if (filename == null) return null;
            // Backslash is removed from the invalid set, so path separators survive and a name
            // like "a\b:c" becomes "a\b_c".
            var pattern = "[" + new string(Path.GetInvalidFileNameChars()).Replace("\\", "") + "]";
            // Every invalid character is replaced on its own, so two bad characters in a row give
            // two copies of the replacement string.
            return Regex.Replace(filename, pattern, replace);
        }

        /// <summary>
        /// Check whether a filename is valid.
        /// </summary>
        /// <param name="value">Candidate file name (not a full path).</param>
        /// <returns>True when the name is valid.</returns>
        public static bool IsValidSimpleFilename(string value)
        {
            // Unlike SafeFilename, a backslash here makes the name invalid, because the full
            // invalid set is used.
            return !string.IsNullOrEmpty(value) && !Path.GetInvalidFileNameChars().Intersect(value).Any();
        }

        /// <summary>
        /// Confirm that a directory exists.  If it didn't exist, it is created.
        /// </summary>
        /// <param name="d">Fully qualified directory (could be UNC).</param>
        public static void ConfirmDir(string d)
        {
            if (!Directory.Exists(d))
            {
                Directory.CreateDirectory(d);
            }
        }

        /// <summary>
        /// Creates the shared diagnostics folder under the temp path on first use, so callers only
        /// pass a simple name.
        /// </summary>
        private static string EnsureDiag(string filename)
        {
            var td = Path.Combine(Path.GetTempPath(), "_carbon_diagnostics");
            if (!Directory.Exists(td))
            {
                Directory.CreateDirectory(td);
            }
            return Path.Combine(td, filename);
        }

        /// <summary>
        /// Diagnostics: write a text file to temp folder unconditionally.  Overwrites any existing.
        /// </summary>
        /// <param name="filename">Simple file name, not full path.</param>
        /// <param name="content">Content to write into the file.</param>
        public static void WriteDiagnosticText(string filename, string content) => File.WriteAllText(EnsureDiag(filename), content);

        /// <summary>
        /// Diagnostics: write a binary file to temp folder unconditionally.  Overwrites any existing.
        /// </summary>
        /// <param name="filename">Simple file name, not full path.</param>
        /// <param name="content">Content to write into the file.</param>
        public static void WriteDiagnosticBytes(string filename, byte[] content) => File.WriteAllBytes(EnsureDiag(filename), content);

        /// <summary>
        /// Serialize an object properties as "Name=Value" lines.
        /// </summary>
        /// <param name="source">Object to describe.</param>
        /// <param name="attribute">When specified, the Property attribute class.</param>
        /// <param name="joiner">When specified, override line joiner (defaults to newline).</param>
        /// <returns>String containing the object.</returns>
        public static string SerializeSimpleJoined(object source, Type attribute, string joiner = "\n")
        {
            if (source == null) return null;

            var type = source.GetType();
            // With a null attribute every public instance property is written; otherwise the
            // attribute type must match exactly, so subclasses of the attribute are not counted.
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => attribute == null || p.GetCustomAttributes().Any(a => a.GetType() == attribute)).ToArray();
            var items = from p in props
                        let rawval = p.GetValue(source, null)
                        let conv = TypeDescriptor.GetConverter(p.PropertyType)
                        let textval = conv.ConvertToInvariantString(rawval)
                        select p.Name + "=" + textval;
            // Values are not escaped, so a value that contains the joiner splits into extra lines
            // and the round trip breaks.
            return string.Join(joiner, items);
        }

        /// <summary>
        /// Deserialize a string of lines into an object with Name=Value statements.
        /// </summary>
        /// <typeparam name="T">The type class to deserialize to.</typeparam>
        /// <param name="joined">The string containing the serialized settings.</param>
        /// <param name="joiner">When specified, override line joiner (default is newline).</param>
        /// <returns>Deserialized class entity.</returns>
        public static T DeserializeSimpleJoined<T>(string joined, string joiner = "\n") where T : class, new()
        {
            var settings = new T();
            var type = settings.GetType();

            // The joiner is split on as a whole, so "\r\n" leaves no empty lines between entries.
            var lines = joined.Split(joiner);
            foreach (var line in lines)
            {
                // The name must be word characters only; the value is everything after the first
                // '=' and may contain further '=' characters.
                var m = Regex.Match(line, @"^(\w+)=(.*)$");
                if (!m.Success)
                    throw new CarbonException(150, $"Deserialize joined string token incorrectly formatted '{line}'");

                var name = m.Groups[1].Value;
                var value = m.Groups[2].Value;
                // An empty value becomes null, so a string property written as empty reads back as
                // null.
                if (value.Length == 0)
                {
                    value = null;
                }

                var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null)
                    throw new CarbonException(152, $"Deserialize type {type.FullName} property {name} is not found");

                var conv = TypeDescriptor.GetConverter(prop.PropertyType);
                // Strings skip the converter, which is what keeps null intact; for a value type a
                // null value goes through ConvertFromInvariantString.
                var final = prop.PropertyType == typeof(string) ? value : conv.ConvertFromInvariantString(value);
                prop.SetValue(settings, final, null);
            }

            return settings;
        }
    }
}
