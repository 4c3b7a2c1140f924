/*
 * Keeps settings in one XML file laid out as settings, groups, group and setting elements, with
 * each group and setting identified by its name attribute. The constructor loads or creates the
 * file once. After that, every read searches the cached groups element, and every change edits it
 * and then calls InnerSave, which rewrites the whole file. A null group is stored under the name
 * "__null__" through CanonicalGroupCore. Scalars are kept as invariant strings, while MakeSetting
 * gives byte, string, int and long arrays their own encodings, which the matching GetCore readers
 * undo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Talritix.NSettings
{
    /// <summary>
    /// A settings implementation that is backed to the file system using direct
    /// XDocument manipulation.
    /// </summary>
    public class XmlFileSettings : BaseProcessor
    {
        /// <summary>
        /// The parsed file and its groups element. All lookups go through groups, so it must be
        /// re-pointed whenever doc is replaced, as MakeNewDoc and InnerLoad do.
        /// </summary>
        XDocument doc;
        XElement groups;
        /// <summary>
        /// Used both to load in the constructor and to rewrite the file on every InnerSave.
        /// </summary>
        readonly string backingFilename;
        const string RootElementName = "settings";
        const string GroupsElementName = "groups";
        const string GroupElementName = "group";
        const string SettingElementName = "setting";
        const string NameAttrName = "name";
        /// <summary>
        /// Name attribute of the null group; ListGroupsCore maps it back to null.
        /// </summary>
        const string DefaultGroupName = "__null__";
        /// <summary>
        /// Names for the bookkeeping element that InnerSave rebuilds beside groups under the root
        /// on every save.
        /// </summary>
        const string EnvElementName = "environment";
        const string EnvCountElementName = "saveCount";
        const string EnvUtcElementName = "saveUtc";
        const string EnvMachineElementName = "machine";
        const string EnvAsmElementName = "assembly";

        /// <summary>
        /// Create an XML file settings processor.
        /// </summary>
        /// <param name='backingFilename'>
        /// The XML file that contains settings. If no file exists, one is created.
        /// If a non-XML file is found, an exception is thrown.
        /// </param>
        public XmlFileSettings(string backingFilename)
        {
            if(backingFilename == null) throw new ArgumentNullException("backingFilename");
            this.backingFilename = backingFilename;
            // Loading happens here, so a missing or unparsable file is replaced on disk by a fresh
            // document before the constructor returns.
            InnerLoad();
        }

        protected override void SaveCore(string group, string key, object value)
        {
            // FindGroup canonicalizes the name, so a null group resolves to the "__null__"
            // element.
            var groupE = FindGroup(group);
            // Saving into an unknown group creates its element first, so the first Put to a new
            // group needs no separate step; a delete there has nothing to remove.
            if(groupE == null) { if(value == null) return; groupE = MakeGroup(group); groups.Add(groupE); }
            var keyE = FindKey(groupE, key);
            // A null value means delete. An existing setting is swapped whole with ReplaceWith
            // rather than edited, so changing its type (say from int[] to string) leaves no stale
            // children or count attribute.
            if(value == null)
            {
                if(keyE != null) keyE.Remove();
            }
            else if(keyE == null)
            {
                groupE.Add(MakeSetting(key, value));
            }
            else
            {
                keyE.ReplaceWith(MakeSetting(key, value));
            }
            // Runs even when nothing changed, such as deleting an absent key from an existing
            // group, which still raises saveCount.
            InnerSave();
        }

        protected override string GetCoreString(string group, string key, string fallback)
        {
            var keyE = FindKey(group, key);
            // The explicit string cast yields the element's whole text, so for an array setting it
            // returns the children's text run together.
            if(keyE == null) return fallback;
            else return (string)keyE;
        }

        protected override string[] GetCoreStrings(string group, string key, string[] fallback)
        {
            var keyE = FindKey(group, key);
            if(keyE == null) return fallback;
            else return keyE.Elements().Select(e => {
                // The length attribute separates null (-1) from empty (0), which element text
                // alone cannot. For example, {"a", null, ""} is written with lengths 1, -1, 0 and
                // reads back as the same three values.
                var len = (int) e.Attribute("length");
                if(len == -1) return null;
                if(len == 0) return string.Empty;
                return (string) e;
            }).ToArray();
        }

        protected override int[] GetCoreInts(string group, string key, int[] fallback)
        {
            var keyE = FindKey(group, key);
            // Each child element is parsed as an int. The count attribute is not read, so the
            // array length comes from the number of children.
            if(keyE == null) return fallback;
            else return keyE.Elements().Select(e => (int) e).ToArray();
        }

        protected override long[] GetCoreLongs(string group, string key, long[] fallback)
        {
            var keyE = FindKey(group, key);
            if(keyE == null) return fallback;
            else return keyE.Elements().Select(e => (long) e).ToArray();
        }

        protected override int? GetCoreInt(string group, string key, int? fallback)
        {
            // All the scalar readers share GetCore, which reverses the invariant-string conversion
            // done in MakeSetting.
            return GetCore<int?>(group, key, fallback);
        }

        protected override bool? GetCoreBool(string group, string key, bool? fallback)
        {
            return GetCore<bool?>(group, key, fallback);
        }

        protected override long? GetCoreLong(string group, string key, long? fallback)
        {
            return GetCore<long?>(group, key, fallback);
        }

        protected override decimal? GetCoreDecimal(string group, string key, decimal? fallback)
        {
            return GetCore<decimal?>(group, key, fallback);
        }

        protected override double? GetCoreDouble(string group, string key, double? fallback)
        {
            return GetCore<double?>(group, key, fallback);
        }

        protected override float? GetCoreFloat(string group, string key, float? fallback)
        {
            return GetCore<float?>(group, key, fallback);
        }

        protected override DateTime? GetCoreDateTime(string group, string key, DateTime? fallback)
        {
            return GetCore<DateTime?>(group, key, fallback);
        }

        protected override Guid? GetCoreGuid(string group, string key, Guid? fallback)
        {
            return GetCore<Guid?>(group, key, fallback);
        }

        protected override byte[] GetCoreBuffer(string group, string key, byte[] fallback)
        {
            // Reads the binhex text that MakeSetting writes for byte[] values; whenever the
            // decoded result is null, the fallback is returned.
            return DecodeBufferFromBinhex(GetCoreString(group, key, null)) ?? fallback;
        }

        protected override T GetCore<T>(string group, string key, T fallback)
        {
            var plain = GetCoreString(group, key, null);
            // The fallback covers only an absent key. A stored string the converter cannot parse
            // makes ConvertFromInvariantString throw instead.
            if(plain == null) return fallback;
            var conv = TypeDescriptor.GetConverter(typeof(T));
            return (T)conv.ConvertFromInvariantString(plain);
        }

        protected override string[] ListGroupsCore()
        {
            // Maps "__null__" back to null and sorts by upper-invariant name, with null first
            // under the default string comparer. For example, stored "beta", "__null__" and
            // "Alpha" list as null, "Alpha", "beta".
            return (from e in groups.Elements()
                    let encodedName = (string)e.Attribute(NameAttrName)
                    let name = encodedName == DefaultGroupName ? null : encodedName
                    orderby name == null ? null : name.ToUpperInvariant()
                    select name).ToArray();
        }

        protected override string[] ListKeysCore(string group)
        {
            var groupE = FindGroup(group);
            if(groupE == null) return new string[0];
            // Keys are sorted case-insensitively, the same way as groups.
            return groupE.Elements().Select(e => (string)e.Attribute(NameAttrName))
                .OrderBy(e => e.ToUpperInvariant()).ToArray();
        }

        protected override bool ContainsGroupCore(string group)
        {
            return groups.Elements().Any(e => (string)e.Attribute(NameAttrName) == group);
        }

        protected override bool ContainsKeyCore(string group, string key)
        {
            var groupE = FindGroup(group);
            if(groupE == null) return false;
            return groupE.Elements().Any(e => (string)e.Attribute(NameAttrName) == key);
        }

        protected override void DeleteAllCore()
        {
            // Removes only the children of groups. The root, the groups element and the
            // environment element stay, so later saves keep counting.
            groups.RemoveAll();
            InnerSave();
        }

        protected override bool DeleteGroupCore(string group)
        {
            var groupE = FindGroup(group);
            if(groupE == null) return false;
            groupE.Remove();
            InnerSave();
            return true;
        }

        protected override bool DeleteKeyCore(string group, string key)
        {
            var groupE = FindGroup(group);
            if(groupE == null) return false;
            var keyE = FindKey(groupE, key);
            if(keyE == null) return false;
            keyE.Remove();
            // A group left with no settings is removed as well, so ListGroups no longer reports
            // it.
            if(groupE.Elements().Count() == 0) { groupE.Remove(); }
            InnerSave();
            return true;
        }

        protected override IEnumerable<XElement> GetCoreExportArgumentElements()
        {
            // The only constructor argument, the file path, is reported in the export.
            yield return new XElement("backingFilename", backingFilename);
        }

        protected override IEnumerable<XElement> GetCoreExportElements()
        {
            // Yields the stored group elements in the same case-insensitive order as
            // ListGroupsCore, but keeps the raw "__null__" name.
            return from g in groups.Elements()
                   let name = (string)g.Attribute(NameAttrName)
                   orderby name == null ? null : name.ToUpperInvariant()
                   select g;
        }

        protected override string CanonicalGroupCore(object plainGroup)
        {
            // Any group object becomes its ToString() text (an enum value becomes its member
            // name), and null becomes "__null__"; FindGroup compares stored names against this
            // form.
            return plainGroup == null ? DefaultGroupName : plainGroup.ToString();
        }

        static XElement MakeGroup(string name)
        {
            return new XElement(GroupElementName, new XAttribute(NameAttrName, name));
        }

        static XElement MakeSetting(string name, object value)
        {
            // Type checks run in order. byte[] becomes binhex text. string[], int[] and long[]
            // become one child per item plus a count attribute, so int[] {3, 5} gives count 2 with
            // children 3 and 5. Any other array throws NotSupportedException, and everything else
            // is stored as the converter's invariant string.
            var bufferValue = value as byte[];
            if(bufferValue != null) return new XElement(SettingElementName, new XAttribute(NameAttrName, name), EncodeBufferToBinhex(bufferValue));
            var stringsValue = value as string[];
            if(stringsValue != null) return new XElement(SettingElementName, new XAttribute(NameAttrName, name), new XAttribute("count", stringsValue.Length),
                stringsValue.Select(s => new XElement("string", new XAttribute("length", s == null ? (-1) : s.Length), s)));
            var intsValue = value as int[];
            if(intsValue != null) return new XElement(SettingElementName, new XAttribute(NameAttrName, name), new XAttribute("count", intsValue.Length),
                intsValue.Select(n => new XElement("int", n)));
            var longsValue = value as long[];
            if(longsValue != null) return new XElement(SettingElementName, new XAttribute(NameAttrName, name), new XAttribute("count", longsValue.Length),
                longsValue.Select(n => new XElement("long", n)));
            if(value.GetType().IsArray) throw new NotSupportedException("Put arrays of objects other than byte or string");
            var conv = TypeDescriptor.GetConverter(value);
            return new XElement(SettingElementName, new XAttribute(NameAttrName, name), conv.ConvertToInvariantString(value));
        }

        XElement FindGroup(string group)
        {
            // The comparison uses the canonical form, so passing either null or "__null__" finds
            // the null group.
            return groups.Elements().FirstOrDefault(e => (string)e.Attribute(NameAttrName) == CanonicalGroupCore(group));
        }

        static XElement FindKey(XElement group, string key)
        {
            // Returns the first match by name attribute; string equality here is ordinal and
            // case-sensitive.
            return group.Elements().FirstOrDefault(e => (string)e.Attribute(NameAttrName) == key);
        }

        XElement FindKey(string group, string key)
        {
            var groupE = FindGroup(group);
            if(groupE == null) return null;
            return FindKey(groupE, key);
        }

        void MakeNewDoc()
        {
            // The root carries a dataEncoding marker and an empty groups element; the first
            // InnerSave adds the environment element.
            doc = new XDocument(
                new XElement(RootElementName,
                    new XAttribute("dataEncoding", "Invariant Strings"),
                    new XElement(GroupsElementName)));
            groups = doc.Root.Element(GroupsElementName);
        }

        void InnerLoad()
        {
            // Only an XmlException is caught. An unparsable file is not reported; it is replaced
            // by a fresh empty document and overwritten on disk.
            if(File.Exists(backingFilename))
            {
                try
                {
                    doc = XDocument.Load(backingFilename);
                    groups = doc.Root.Element(GroupsElementName);
                }
                catch(XmlException)
                {
                    MakeNewDoc();
                    InnerSave();
                }
            }
            else
            {
                MakeNewDoc();
                InnerSave();
            }
        }

        void InnerSave()
        {
            // saveCount is read back from the previous environment element and incremented: a
            // missing element gives 1, and a stored 4 gives 5.
            int? count = null;
            var env = doc.Root.Element(EnvElementName);
            if(env != null)
            {
                count = (int?)env.Element(EnvCountElementName);
            }
            // The environment element is rebuilt on each save with the UTC time, the machine name
            // and this assembly's full name.
            var newEnv = new XElement(EnvElementName,
                new XElement(EnvCountElementName, ((count == null) ? 0 : count.Value) + 1),
                new XElement(EnvUtcElementName, DateTime.UtcNow),
                new XElement(EnvMachineElementName, Environment.MachineName),
                new XElement(EnvAsmElementName, GetType().Assembly.FullName)
            );
            // An existing environment element is replaced in place; a new document gets one
            // appended after groups.
            if(env != null)
            {
                env.ReplaceWith(newEnv);
            }
            else
            {
                doc.Root.Add(newEnv);
            }
            // The whole document is written each time, so the cost of a save grows with the number
            // of settings.
            doc.Save(backingFilename);
        }
    }
}
