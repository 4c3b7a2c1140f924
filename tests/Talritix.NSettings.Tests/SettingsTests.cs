/*
 * Runs the same test bodies against both ISettingsProcessor backends: an XML file in the temp
 * folder and the registry under HKCU\Software. Store gives each test a name built from a fresh
 * GUID, so runs do not touch each other's data, and Dispose deletes that data again. The tests
 * cover typed Put/Get round trips and fallbacks, listing and deleting groups and keys, the shape
 * of the Export XML, XML save counting and recovery from a broken file, registry version checks,
 * and the BaseProcessor static encoders. The registry cases need Microsoft.Win32 registry access.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace Talritix.NSettings.Tests
{
    /// <summary>
    /// A store with its own file or company name, removed again on Dispose.
    /// </summary>
    sealed class Store : IDisposable
    {
        /// <summary>
        /// The XML backend is given FilePath. The registry backend is given Name as the company,
        /// with a fixed product "Product" and version "1.2".
        /// </summary>
        public readonly ISettingsProcessor Settings;
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so the name is usable both as a file
        /// name and as a registry key.
        /// </summary>
        public readonly string Name = "nsettings-test-" + Guid.NewGuid().ToString("N");
        readonly string kind;

        public Store(string kind)
        {
            this.kind = kind;
            // FilePath depends on Name, which is a field initializer and so is already set when
            // this constructor body runs.
            Settings = kind == "xml" ? (ISettingsProcessor)new XmlFileSettings(FilePath) : new RegistrySettings(Name, "Product", "1.2");
        }

        public string FilePath => Path.Combine(Path.GetTempPath(), Name + ".xml");

        /// <summary>
        /// File.Delete does not throw when the file is missing. For the registry, false makes
        /// DeleteSubKeyTree skip a key that does not exist, and it removes every subkey below it.
        /// </summary>
        public void Dispose()
        {
            if (kind == "xml") File.Delete(FilePath);
            else Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + Name, false);
        }
    }

    public class SettingsTests
    {
        /// <summary>
        /// Each theory runs once per backend, so every assertion must hold for both unless it
        /// branches on kind.
        /// </summary>
        [Theory, InlineData("xml"), InlineData("registry")]
        public void PutAndGet_EveryTypeWithFallbacks(string kind)
        {
            using (var store = new Store(kind))
            {
                var s = store.Settings;
                // A DateTime without a kind is Unspecified, so it must come back unchanged from
                // both backends.
                var when = new DateTime(2024, 5, 6, 7, 8, 9);
                var id = Guid.NewGuid();
                s.Put("g", "str", "text");
                // Mono's registry reads an empty item of a multi-string back as null, so the
                // registry case holds none.
                var strs = kind == "xml" ? new[] { "a", null, "", "b" } : new[] { "a", null, "b" };
                s.Put("g", "strs", strs);
                s.Put("g", "ints", new[] { 1, -2, 30 });
                s.Put("g", "noints", new int[0]);
                s.Put("g", "longs", new[] { long.MaxValue, -1L });
                s.Put("g", "int", -7);
                s.Put("g", "long", 1L << 40);
                s.Put("g", "bool", true);
                s.Put("g", "bytes", new byte[] { 0, 0xAB, 0xFF });
                s.Put("g", "date", when);
                var utc = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                s.Put("g", "utc", utc);
                // 0.1 + 0.2 is not exactly 0.3, so exact equality checks that every digit of a
                // double survives; 1.1f does the same for float.
                s.Put("g", "double", 0.1 + 0.2);
                s.Put("g", "float", 1.1f);
                s.Put("g", "decimal", 12.345m);
                s.Put("g", "guid", id);

                Assert.Equal("text", s.Get("g", "str"));
                Assert.Equal(strs, s.GetStrings("g", "strs", null));
                Assert.Equal(new[] { 1, -2, 30 }, s.GetInts("g", "ints", null));
                Assert.Empty(s.GetInts("g", "noints", null));
                Assert.Equal(new[] { long.MaxValue, -1L }, s.GetLongs("g", "longs", null));
                Assert.Equal(-7, s.GetInt("g", "int"));
                Assert.Equal(1L << 40, s.GetLong("g", "long", 0));
                Assert.True(s.GetBool("g", "bool", false));
                Assert.Equal(new byte[] { 0, 0xAB, 0xFF }, s.GetBuffer("g", "bytes", null));
                Assert.Equal(when, s.GetDateTime("g", "date"));
                var utcBack = s.GetDateTime("g", "utc").Value;
                // The registry keeps the round-trip "o" text; the XML file's DateTime converter
                // keeps the clock time only.
                Assert.Equal((utc.Ticks, kind == "xml" ? DateTimeKind.Unspecified : DateTimeKind.Utc), (utcBack.Ticks, utcBack.Kind));
                Assert.Equal(0.1 + 0.2, s.GetDouble("g", "double", 0));
                Assert.Equal(1.1f, s.GetFloat("g", "float"));
                Assert.Equal(12.345m, s.GetDecimal("g", "decimal", 0));
                Assert.Equal(id, s.GetGuid("g", "guid", Guid.Empty));
                // The generic Get takes its type from the fallback: a Guid, an int or a long here,
                // and nullable types at 285 and 287.
                Assert.Equal(id, s.Get("g", "guid", Guid.Empty));
                Assert.Equal(12.345m, s.Get<decimal?>("g", "decimal", null));
                Assert.Equal(-7, s.Get("g", "int", 0));
                Assert.Equal(-7, s.Get<int?>("g", "int", null));
                Assert.Equal(1L << 40, s.Get("g", "long", 0L));
                Assert.True(s.Get("g", "bool", false));

                // A missing key, or a missing group as in ("none", "none"), gives null from a
                // getter without a fallback and the fallback value from the overloads that take
                // one.
                Assert.Null(s.Get("g", "none"));
                Assert.Equal("fb", s.Get("g", "none", "fb"));
                Assert.Equal(new[] { "x" }, s.GetStrings("g", "none", new[] { "x" }));
                Assert.Equal(new[] { 9 }, s.GetInts("none", "none", new[] { 9 }));
                Assert.Equal(new[] { 9L }, s.GetLongs("g", "none", new[] { 9L }));
                Assert.Null(s.GetBool("g", "none"));
                Assert.True(s.GetBool("g", "none", true));
                Assert.Equal(5, s.GetInt("g", "none", 5));
                Assert.Null(s.GetLong("none", "none"));
                Assert.Equal(2.5, s.GetDouble("g", "none", 2.5));
                Assert.Null(s.GetFloat("g", "none"));
                Assert.Null(s.GetDecimal("g", "none"));
                Assert.Equal(when, s.GetDateTime("g", "none", when));
                Assert.Null(s.GetGuid("g", "none"));
                Assert.Equal(new byte[] { 1 }, s.GetBuffer("g", "none", new byte[] { 1 }));
                Assert.Equal(7, s.Get("g", "none", 7));

                // Putting null removes the key instead of storing an empty value.
                s.Put("g", "str", null);
                Assert.False(s.ContainsKey("g", "str"));
                Assert.Null(s.Get("g", "str"));
                // Arrays of double are not a supported type.
                Assert.Throws<NotSupportedException>(() => s.Put("g", "doubles", new[] { 1.0 }));
                // A null key throws on Put and Get, but ContainsKey just returns false.
                Assert.Throws<ArgumentNullException>(() => s.Put("g", null, 1));
                Assert.Throws<ArgumentNullException>(() => s.Get("g", null));
                Assert.False(s.ContainsKey("g", null));
            }
        }

        [Theory, InlineData("xml"), InlineData("registry")]
        public void Groups_ListContainAndDelete(string kind)
        {
            using (var store = new Store(kind))
            {
                var s = store.Settings;
                // Group names are lower case because Mono's registry lists subkeys in lower case.
                s.Put(null, "a", 1);
                // The null group is the root group, and ListGroups returns it first, ahead of the
                // named groups.
                s.Put("g2", "b", 2);
                s.Put("g1", "c", 3);
                s.Put("g1", "B", 4);

                Assert.Equal(new[] { null, "g1", "g2" }, s.ListGroups());
                Assert.Equal(new[] { "a" }, s.ListKeys(null));
                // Keys keep the case they were written with.
                Assert.Equal(new[] { "B", "c" }, s.ListKeys("g1"));
                Assert.Empty(s.ListKeys("nope"));
                Assert.True(s.ContainsGroup(null));
                Assert.True(s.ContainsGroup("g2"));
                Assert.False(s.ContainsGroup("nope"));
                Assert.True(s.ContainsKey("g1", "c"));
                Assert.False(s.ContainsKey("g1", "a"));

                // DeleteKey returns true only when the key existed.
                Assert.True(s.DeleteKey("g1", "c"));
                Assert.False(s.DeleteKey("g1", "c"));
                Assert.True(s.ContainsGroup("g1"));
                // Deleting the last key of a group removes the group as well; the same holds for
                // the root group at 345.
                Assert.True(s.DeleteKey("g1", "B"));
                Assert.False(s.ContainsGroup("g1"));
                Assert.True(s.DeleteKey(null, "a"));
                Assert.False(s.ContainsGroup(null));

                // DeleteGroup returns true once and false on the second call.
                Assert.True(s.DeleteGroup("g2"));
                Assert.False(s.DeleteGroup("g2"));
                Assert.Empty(s.ListGroups());

                s.Put(null, "a", 1);
                s.Put("x", "y", "z");
                // DeleteAll clears every group, including the root.
                s.DeleteAll();
                Assert.Empty(s.ListGroups());
                Assert.Null(s.Get("x", "y"));
            }
        }

        [Theory, InlineData("xml"), InlineData("registry")]
        public void Export_ShowsArgumentsAndSettings(string kind)
        {
            using (var store = new Store(kind))
            {
                var s = store.Settings;
                s.Put("grp", "k", "v");
                s.Put("grp", "list", new[] { "p", null });
                s.Put("grp", "bytes", new byte[] { 0x0A, 0xFF });
                // Export returns an XElement that holds the processor name, the constructor
                // arguments and all settings.
                var export = s.Export();

                Assert.Equal(s.GetType().Name, (string)export.Element("processor").Element("name"));
                var args = export.Element("arguments");
                if (kind == "xml")
                    Assert.Equal(store.FilePath, (string)args.Element("backingFilename"));
                else
                    Assert.Equal(new[] { store.Name, "Product", "1.2" }, args.Elements().Select(e => (string)e));
                var group = export.Element("settings").Elements("group").Single(g => (string)g.Attribute("name") == "grp");
                Assert.Equal("v", (string)group.Elements("setting").Single(e => (string)e.Attribute("name") == "k"));
                // Byte arrays are exported as binhex text.
                Assert.Equal("0AFF", (string)group.Elements("setting").Single(e => (string)e.Attribute("name") == "bytes"));
                var list = group.Elements("setting").Single(e => (string)e.Attribute("name") == "list");
                // Each string in a list carries a length attribute: "p" gives 1 and null gives -1,
                // so null can be told apart from an empty string.
                Assert.Equal(new[] { "1", "-1" }, list.Elements("string").Select(e => (string)e.Attribute("length")));
            }
        }

        [Fact]
        public void XmlFile_PersistsCountsSavesAndReplacesBadFiles()
        {
            using (var store = new Store("xml"))
            {
                // Reads environment/saveCount from the file on disk, not from the processor in
                // memory.
                int SaveCount() => (int)XDocument.Load(store.FilePath).Root.Element("environment").Element("saveCount");
                // Building the store already saved the file once. Each Put saves again, so two
                // Puts take the count to 3.
                Assert.Equal(1, SaveCount());
                store.Settings.Put("g", "k", 42);
                store.Settings.Put("g", "k", 43);
                Assert.Equal(3, SaveCount());
                // A second instance reading the same file sees the last value written.
                Assert.Equal(43, new XmlFileSettings(store.FilePath).GetInt("g", "k", 0));

                // When the file is not valid XML, a new instance starts empty and writes a fresh
                // file, so the count is back at 1.
                File.WriteAllText(store.FilePath, "not xml at all");
                var fresh = new XmlFileSettings(store.FilePath);
                Assert.Empty(fresh.ListGroups());
                Assert.Equal(1, SaveCount());
                Assert.Throws<ArgumentNullException>(() => new XmlFileSettings(null));
            }
        }

        [Fact]
        public void Registry_TakesOnlyMajorMinorVersions()
        {
            // This test does not use Store, because Store always passes version "1.2".
            var company = "nsettings-test-" + Guid.NewGuid().ToString("N");
            try
            {
                var s = new RegistrySettings(company, "Product", "10.25");
                s.Put("g", "k", 1);
                // Product and version are joined by a space in the subkey name, and the group
                // becomes a subkey below it.
                Assert.NotNull(Registry.CurrentUser.OpenSubKey($@"Software\{company}\Product 10.25\g"));
                // Only a major.minor version made of digits is accepted; three parts or a leading
                // letter throw.
                Assert.Throws<ArgumentException>(() => new RegistrySettings(company, "Product", "1.2.3"));
                Assert.Throws<ArgumentException>(() => new RegistrySettings(company, "Product", "v1.2"));
            }
            finally
            {
                // The finally block removes the key even when an assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + company, false);
            }
        }

        [Fact]
        public void StaticHelpers_EncodeAndRefuse()
        {
            // ToSafeStringArray swaps null for the marker "__nil__" and keeps empty strings. A
            // real "__nil__" value is refused, because it would read back as null.
            Assert.Equal(new[] { "x", "__nil__", "" }, BaseProcessor.ToSafeStringArray(new[] { "x", null, "" }));
            Assert.Equal(new[] { "x", null, "" }, BaseProcessor.FromSafeStringArray(new[] { "x", "__nil__", "" }));
            Assert.Throws<NotSupportedException>(() => BaseProcessor.ToSafeStringArray(new[] { "__nil__" }));

            // MultiStringJoin uses '|' as the separator and writes null as the marker, so an empty
            // item shows up as two adjacent separators. An item holding '|' or the marker throws
            // ArgumentException, not the NotSupportedException that ToSafeStringArray throws.
            Assert.Equal("a|__nil__||b", BaseProcessor.MultiStringJoin(new[] { "a", null, "", "b" }));
            Assert.Equal(new[] { "a", null, "", "b" }, BaseProcessor.MultiStringSplit("a|__nil__||b"));
            Assert.Null(BaseProcessor.MultiStringJoin(null));
            Assert.Null(BaseProcessor.MultiStringSplit(null));
            Assert.Throws<ArgumentException>(() => BaseProcessor.MultiStringJoin(new[] { "a|b" }));
            Assert.Throws<ArgumentException>(() => BaseProcessor.MultiStringJoin(new[] { "__nil__" }));

            // Each byte becomes two upper-case hex digits, and an empty buffer becomes an empty
            // string.
            Assert.Equal("0AFF", BaseProcessor.EncodeBufferToBinhex(new byte[] { 0x0A, 0xFF }));
            Assert.Equal("", BaseProcessor.EncodeBufferToBinhex(new byte[0]));
            Assert.Null(BaseProcessor.EncodeBufferToBinhex(null));
            // Decoding accepts either case and drops the trailing odd digit "B"; non-hex text such
            // as "zz" throws FormatException.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, BaseProcessor.DecodeBufferFromBinhex("0aFFB"));
            Assert.Null(BaseProcessor.DecodeBufferFromBinhex(null));
            Assert.Throws<FormatException>(() => BaseProcessor.DecodeBufferFromBinhex("zz"));

            // Bools are stored as 1 and 0, and on reading, the non-zero value -1 also counts as
            // true.
            Assert.Equal((1, 0), (BaseProcessor.EncodeBoolToInt(true), BaseProcessor.EncodeBoolToInt(false)));
            Assert.True(BaseProcessor.DecodeBoolFromInt(-1));
            Assert.False(BaseProcessor.DecodeBoolFromInt(0));
        }
    }
}
