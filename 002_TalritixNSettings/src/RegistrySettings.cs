/*
 * Keeps settings in the current user's registry, under Software\company\"product version", with
 * each group as a subkey and each setting as a named value; settings with no group sit on the home
 * key itself. The constructor fixes that home path and creates the key. After that, every
 * operation opens a new RegistryKey through MakeKey: read-only for reads, which gives null when
 * the group is missing, or writable, which creates missing keys. SaveCore picks a registry value
 * kind for each .NET type, and each GetCore method has to read back that same kind. Export walks
 * the home key and its direct subkeys into group and setting XML elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Talritix.NSettings
{
  public class RegistrySettings : BaseProcessor
  {
    /// <summary>
    /// homePath is relative to HKEY_CURRENT_USER. company, product and version are kept only so
    /// they can be written out as export arguments.
    /// </summary>
    readonly string homePath, company, product, version;

    public RegistrySettings()
      : this(null, null, null)
    { }

    public RegistrySettings(string company, string product, string version)
    {
      // GetEntryAssembly can return null, so the executing assembly and then the calling assembly
      // are tried in turn. The assembly found supplies any argument that was passed as null.
      var asm = Assembly.GetEntryAssembly();
      if (asm == null)
      {
        asm = Assembly.GetExecutingAssembly();
        if (asm == null)
          asm = Assembly.GetCallingAssembly();
      }

      if (company == null)
      {
        var attr = asm.GetCustomAttribute<AssemblyCompanyAttribute>();
        if (attr == null)
          throw new ArgumentException("The company name is not specified and a default cannot be determined from the call or entry assembly attributes");
        company = attr.Company;
      }
      this.company = company;

      if (product == null)
      {
        var attr = asm.GetCustomAttribute<AssemblyProductAttribute>();
        if (attr == null)
          throw new ArgumentException("The product name is not specified and a default cannot be determined from the call or entry assembly attributes");
        product = attr.Product;
      }
      this.product = product;

      if (version == null)
      {
        var name = asm.GetName();
        version = string.Format(CultureInfo.CurrentCulture, "{0}.{1}", name.Version.Major, name.Version.Minor);
      }
      // Explicit versions are checked as well: 1–4 digits, a dot, then 1–5 digits. "2.3" passes,
      // while "2.3.1" or "v2" throws.
      if (!Regex.IsMatch(version, @"^\d{1,4}\.\d{1,5}$"))
        throw new ArgumentException("The version number is incorrectly formatted: " + version);
      this.version = version;

      // For example, company "X", product "Y" and version "2.3" give Software\X\Y 2.3.
      this.homePath = Path.Combine("Software", company, string.Format(CultureInfo.CurrentCulture, "{0} {1}", product, version));

      // Creating the home key here lets ListGroupsCore and the other home-key reads use the key
      // without a null check.
      using (MakeKey(null, true)) { }
    }

    /// <summary>
    /// A null value means delete. The type checks run in order: strings, then typed arrays, then
    /// scalars, then any other array is rejected, and everything else goes through its
    /// TypeConverter as invariant text.
    /// </summary>
    protected override void SaveCore(string group, string key, object value)
    {
      // A delete of a missing value returns before the writable open could create its group.
      if (value == null && !ContainsKeyCore(group, key))
        return;
      using (var folder = MakeKey(group, true))
      {
        if (value == null)
        {
          // Passing false keeps this from throwing if the value disappeared after the check above.
          folder.DeleteValue(key, false);
          return;
        }

        string s;
        if ((s = value as string) != null)
        {
          folder.SetValue(key, s, RegistryValueKind.String);
          return;
        }
        string[] ss;
        if ((ss = value as string[]) != null)
        {
          // The array is stored after ToSafeStringArray. GetCoreStrings and MakeExport reverse
          // this with FromSafeStringArray.
          folder.SetValue(key, ToSafeStringArray(ss), RegistryValueKind.MultiString);
          return;
        }
        int[] intA;
        if ((intA = value as int[]) != null)
        {
          // Stored as comma-joined invariant text, so {1,-2,30} becomes "1,-2,30" and an empty
          // array becomes "".
          var s2 = string.Join(",", intA.Select(n => n.ToString(NumberFormatInfo.InvariantInfo)));
          folder.SetValue(key, s2, RegistryValueKind.String);
          return;
        }
        long[] longA;
        if ((longA = value as long[]) != null)
        {
          var s2 = string.Join(",", longA.Select(n => n.ToString(NumberFormatInfo.InvariantInfo)));
          folder.SetValue(key, s2, RegistryValueKind.String);
          return;
        }
        if (value is int intValue)
        {
          folder.SetValue(key, intValue, RegistryValueKind.DWord);
          return;
        }
        if (value is long longValue)
        {
          folder.SetValue(key, longValue, RegistryValueKind.QWord);
          return;
        }
        if (value is bool boolValue)
        {
          // Bools become DWORDs through EncodeBoolToInt, so they have to be read back with
          // DecodeBoolFromInt.
          folder.SetValue(key, EncodeBoolToInt(boolValue), RegistryValueKind.DWord);
          return;
        }
        byte[] bytes;
        if ((bytes = value as byte[]) != null)
        {
          folder.SetValue(key, bytes, RegistryValueKind.Binary);
          return;
        }
        if (value is DateTime dateValue)
        {
          // The "o" format keeps the DateTimeKind and every tick, which is what GetCoreDateTime
          // needs for ParseExact.
          folder.SetValue(key, dateValue.ToString("o", DateTimeFormatInfo.InvariantInfo), RegistryValueKind.String);
          return;
        }
        if (value is double doubleValue)
        {
          // "R" gives text that parses back to the same double or float.
          folder.SetValue(key, doubleValue.ToString("R", NumberFormatInfo.InvariantInfo), RegistryValueKind.String);
          return;
        }
        if (value is float floatValue)
        {
          folder.SetValue(key, floatValue.ToString("R", NumberFormatInfo.InvariantInfo), RegistryValueKind.String);
          return;
        }
        if (value is decimal decimalValue)
        {
          folder.SetValue(key, decimalValue.ToString(NumberFormatInfo.InvariantInfo), RegistryValueKind.String);
          return;
        }
        // Only byte, string, int and long arrays have a storage form here, so any other array
        // stops before the converter fallback.
        if (value.GetType().IsArray)
          throw new NotSupportedException("Put arrays of objects other than byte or string");
        // This fallback covers types such as Guid, whose converter text GetCoreGuid later parses.
        var conv = TypeDescriptor.GetConverter(value);
        folder.SetValue(key, conv.ConvertToInvariantString(value), RegistryValueKind.String);
      }
    }

    protected override string GetCoreString(string group, string key, string fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // A missing value returns the fallback. A non-string kind is turned into text, so a DWORD
        // 5 reads as "5".
        var value = folder.GetValue(key, fallback);
        return value == null ? null : value.ToString();
      }
    }

    protected override string[] GetCoreStrings(string group, string key, string[] fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // The cast needs the value to have been written as a multi-string. The result then passes
        // through FromSafeStringArray.
        var data = (string[]) folder.GetValue(key, fallback);
        return data == null ? null : FromSafeStringArray(data);
      }
    }

    protected override int[] GetCoreInts(string group, string key, int[] fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var value = (string) folder.GetValue(key, null);
        if (value == null)
          return fallback;
        // An empty string stands for an empty array. Splitting it would give one empty element,
        // which int.Parse rejects.
        if (value.Length == 0)
          return new int[0];
        // "1,-2,30" splits and parses back to {1,-2,30} using invariant number rules.
        return value.Split(",".ToCharArray()).Select(s => int.Parse(s, NumberFormatInfo.InvariantInfo)).ToArray();
      }
    }

    protected override long[] GetCoreLongs(string group, string key, long[] fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var value = (string) folder.GetValue(key, null);
        if (value == null)
          return fallback;
        if (value.Length == 0)
          return new long[0];
        return value.Split(",".ToCharArray()).Select(s => long.Parse(s, NumberFormatInfo.InvariantInfo)).ToArray();
      }
    }

    protected override int? GetCoreInt(string group, string key, int? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // A DWORD comes back as a boxed int, so the cast works only for values written by the int
        // branch of SaveCore.
        return (int?) folder.GetValue(key, fallback);
      }
    }

    protected override long? GetCoreLong(string group, string key, long? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // A QWORD comes back as a boxed long, which matches the long branch of SaveCore.
        return (long?) folder.GetValue(key, fallback);
      }
    }

    protected override bool? GetCoreBool(string group, string key, bool? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // Bools are stored as DWORDs, so the int is read and then decoded, and a missing value
        // gives the fallback.
        var value = (int?) folder.GetValue(key, null);
        return value == null ? fallback : DecodeBoolFromInt(value.Value);
      }
    }

    protected override decimal? GetCoreDecimal(string group, string key, decimal? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var s = (string) folder.GetValue(key, null);
        if (s == null)
          return fallback;
        // Decimals are stored as invariant text, so they are parsed with the same culture.
        return decimal.Parse(s, NumberFormatInfo.InvariantInfo);
      }
    }

    protected override double? GetCoreDouble(string group, string key, double? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var s = (string) folder.GetValue(key, null);
        if (s == null)
          return fallback;
        return double.Parse(s, NumberFormatInfo.InvariantInfo);
      }
    }

    protected override float? GetCoreFloat(string group, string key, float? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var s = (string) folder.GetValue(key, null);
        if (s == null)
          return fallback;
        return float.Parse(s, NumberFormatInfo.InvariantInfo);
      }
    }

    protected override DateTime? GetCoreDateTime(string group, string key, DateTime? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var s = (string) folder.GetValue(key, null);
        if (s == null)
          return fallback;
        // RoundtripKind brings back the Kind that "o" wrote: UTC, local with offset, or
        // unspecified.
        return DateTime.ParseExact(s, "o", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind);
      }
    }

    protected override Guid? GetCoreGuid(string group, string key, Guid? fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        var s = (string) folder.GetValue(key, null);
        if (s == null)
          return fallback;
        // Guids are stored as converter text by the fallback branch of SaveCore.
        return new Guid(s);
      }
    }

    protected override byte[] GetCoreBuffer(string group, string key, byte[] fallback)
    {
      using (var folder = MakeKey(group, false))
      {
        if (folder == null)
          return fallback;
        // Binary values come back as byte[] and are cast directly.
        return (byte[]) folder.GetValue(key, fallback);
      }
    }

    /// <summary>
    /// The generic path turns the raw value into invariant text and then converts that text with
    /// T's TypeConverter.
    /// </summary>
    protected override T GetCore<T>(string group, string key, T fallback)
    {
      using (var root = MakeKey(group, false))
      {
        if (root == null)
          return fallback;
        var value = root.GetValue(key, null);
        if (value == null)
          return fallback;
        // Ints and bools come back as DWORDs and longs as QWORDs, not text; bools decode through
        // the same int mapping as GetCoreBool.
        if (value is int && (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?)))
          value = DecodeBoolFromInt((int) value);
        // For T = bool, a stored DWORD 1 is first decoded to a bool and reaches the converter as
        // "True". As "1", BooleanConverter would fail to parse it.
        var conv = TypeDescriptor.GetConverter(typeof(T));
        return (T) conv.ConvertFromInvariantString(Convert.ToString(value, CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// A null entry stands for ungrouped values on the home key and is listed first. Subkey names
    /// follow, sorted without regard to case by upper-invariant form.
    /// </summary>
    protected override string[] ListGroupsCore()
    {
      var ret = new List<string>();
      using (var root = MakeKey(null, false))
      {
        if (root.GetValueNames().Length != 0)
          ret.Add(null);
        ret.AddRange(root.GetSubKeyNames().OrderBy(g => g.ToUpperInvariant()));
        return ret.ToArray();
      }
    }

    protected override string[] ListKeysCore(string group)
    {
      using (var g = MakeKey(group, false))
      {
        if (g == null)
          return new string[0];
        return g.GetValueNames().OrderBy(k => k.ToUpperInvariant()).ToArray();
      }
    }

    protected override bool ContainsGroupCore(string group)
    {
      // Walks the whole group list, so a null group is found only when the home key has values.
      return ListGroupsCore().Contains(group);
    }

    protected override bool ContainsKeyCore(string group, string key)
    {
      // A missing group lists no keys, so the answer is false.
      return ListKeysCore(group).Contains(key);
    }

    /// <summary>
    /// The home key itself stays, so later read-only opens of it still succeed. Only its values and
    /// its subkey trees are removed.
    /// </summary>
    protected override void DeleteAllCore()
    {
      using (var home = MakeKey(null, true))
      {
        foreach (var vname in home.GetValueNames())
          home.DeleteValue(vname);
        foreach (var key in home.GetSubKeyNames())
          home.DeleteSubKeyTree(key);
      }
    }

    /// <summary>
    /// Only direct subkeys of the home key count. A null group never matches and returns false.
    /// </summary>
    protected override bool DeleteGroupCore(string group)
    {
      using (var home = MakeKey(null, true))
      {
        var qualifies = home.GetSubKeyNames().Contains(group);
        if (qualifies)
          home.DeleteSubKeyTree(group);
        return qualifies;
      }
    }

    protected override bool DeleteKeyCore(string group, string key)
    {
      // Checked read-only first, since opening for writing would create a missing group.
      if (!ContainsKeyCore(group, key))
        return false;
      using (var folder = MakeKey(group, true))
      {
        // The key is checked again on the writable handle before the value is deleted.
        var qualifies = folder.GetValueNames().Contains(key);
        if (qualifies)
        {
          folder.DeleteValue(key);
          // Ungrouped values live on the home key, which is never removed here.
          if (group != null)
          {
            // remove the group if value-less
            if (folder.GetValueNames().Length == 0)
            {
              using (var home = MakeKey(null, true))
              {
                // DeleteSubKey throws if the group still has subkeys of its own. The group has
                // just been found to have no values left.
                home.DeleteSubKey(group);
              }
            }
          }
        }
        return qualifies;
      }
    }

    /// <summary>
    /// Writes out the three values that make up the home path.
    /// </summary>
    protected override IEnumerable<XElement> GetCoreExportArgumentElements()
    {
      return new[]
             {
               new XElement("company", company),
               new XElement("product", product),
               new XElement("version", version)
             };
    }

    /// <summary>
    /// This is an iterator, so the home key stays open until enumeration ends or the enumerator is
    /// disposed. Ungrouped values go into a group named "__null__", and subkeys are read one level
    /// deep.
    /// </summary>
    protected override IEnumerable<XElement> GetCoreExportElements()
    {
      using (var registry = MakeKey(null, false))
      {
        yield return
          new XElement(ExportElementGroupName,
                       new XAttribute(ExportAttrName, "__null__"),
                       from vname in registry.GetValueNames()
                       let kind = registry.GetValueKind(vname)
                       select MakeExport(vname, kind, registry.GetValue(vname)));

        foreach (var gname in registry.GetSubKeyNames())
        {
          using (var subkey = MakeKey(gname, false))
          {
            yield return
              new XElement(ExportElementGroupName,
                           new XAttribute(ExportAttrName, gname),
                           from vname in subkey.GetValueNames()
                           let kind = subkey.GetValueKind(vname)
                           select MakeExport(vname, kind, subkey.GetValue(vname)));
          }
        }
      }
    }

    /// <summary>
    /// Element and attribute names shared by the export elements.
    /// </summary>
    const string ExportElementSettingName = "setting";
    const string ExportElementGroupName = "group";
    const string ExportAttrName = "name";

    /// <summary>
    /// Turns one registry value into a setting element named by its key. String arrays become child
    /// elements, buffers become binhex text, and other values are written as element content.
    /// </summary>
    static XElement MakeExport(string key, RegistryValueKind kind, object value)
    {
      var ss = value as string[];
      if (ss != null)
      {
        // Each string carries a length attribute, with -1 for null, so a null string and an empty
        // one stay apart. count holds the number of elements in the stored array.
        var exportData = FromSafeStringArray(ss);
        return new XElement(ExportElementSettingName,
                            new XAttribute(ExportAttrName, key),
                            new XAttribute("count", ss.Length),
                            exportData.Select(s => new XElement("string",
                                                                new XAttribute("length", s == null ? -1 : s.Length),
                                                                s)));
      }

      // Buffers export as the same binhex text that XmlFileSettings keeps.
      var bytes = value as byte[];
      return new XElement(ExportElementSettingName,
                          new XAttribute(ExportAttrName, key),
                          bytes != null ? EncodeBufferToBinhex(bytes) : value);
    }

    /// <summary>
    /// Writable opens create every missing key on the path. Read-only opens return null when the
    /// path is missing, and each reader checks for that. For group "Window", the path is the home
    /// path plus \Window.
    /// </summary>
    RegistryKey MakeKey(string group, bool writable)
    {
      var path = group == null ? homePath : Path.Combine(homePath, group);
      if (writable)
        return Registry.CurrentUser.CreateSubKey(path);
      return Registry.CurrentUser.OpenSubKey(path, false);
    }
  }
}
