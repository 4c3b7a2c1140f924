/*
 * Renders sequences of objects, ADO.NET tables or tab-joined lines as text tables drawn with box
 * characters, and also gives short hex or text samples and grouped bit strings of values. The
 * object and table entry points turn each row into one tab-joined string, put the header row
 * first, and pass the lines to TablizeTsv. TablizeTsv measures the column widths, draws the
 * borders and yields the table line by line. Cell text has its tabs and control characters
 * replaced, so one cell cannot split into two columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Talritix.Common.Basic
{
   public static class NiceFormatter
   {
      /// <summary>
      /// Columns come from the public properties of the first element's runtime type, and every
      /// element is read with that same property list. Null or empty input yields a single marker
      /// line instead of a table.
      /// </summary>
      public static IEnumerable<string> Tablize(this IEnumerable<object> source, int? maxColLen = null, int? maxRows = null)
      {  if (source == null) { yield return "Tablize - NULL";  yield break; }
         if (!source.Any()) { yield return "Tablize - EMPTY"; yield break; }

         var         ty    = source.First().GetType();
         var         props = ty.GetProperties();
         string[]    names = props.Select(p => p.Name).ToArray();
         string      head  = String.Join("\t", names);
         // Built lazily. Each property value goes through TablizeObj, which already applies
         // maxColLen and replaces tabs.
         IEnumerable<string> data = from s in source 
                                    select String.Join("\t", from p in props select TablizeObj(p.GetValue(s), maxColLen));

         IEnumerable<string> all = new[] { head }.Concat(data);

         foreach (var line in TablizeTsv(all, maxColLen, maxRows))
            yield return line;
      }

      public static IEnumerable<string> TablizeAdoTable(DataTable table, int? maxColLen = null, int? maxRows = null)
      {  string      head  = String.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
         // Tabs inside cell values become a literal backslash-t so they don't split the row, and
         // null cells join as empty strings.
         var         data  = table.Rows.Cast<DataRow>().Select(r => String.Join("\t", r.ItemArray.Select(x => x?.ToString().Replace("\t", @"\t"))));
         IEnumerable<string> all = new[] { head }.Concat(data);
         return TablizeTsv(all, maxColLen, maxRows);
      }

      /// <summary>
      /// The input is enumerated several times (Any, First, the width pass and the output pass), so
      /// a lazy sequence is re-evaluated on each pass. The first line is the header, and the column
      /// count is taken from it.
      /// </summary>
      public static IEnumerable<string> TablizeTsv(this IEnumerable<string> tabJoinedLines, int? maxColLen = null, int? maxRows = null)
      {  if (tabJoinedLines == null) { yield return "Tablize - NULL"; yield break; }
         if (!tabJoinedLines.Any()) { yield return "Tablize - EMPTY"; yield break; }

         Func<int,int> cap = l => Math.Min(l, maxColLen ?? Int32.MaxValue);
         int nLenCols = tabJoinedLines.First().Split('\t').Length;
         // Each width is the longest raw cell in that column, measured before escaping or
         // truncation.
         int[] lens = new int[nLenCols];
         foreach (var ss in tabJoinedLines)
            foreach (var cell in ss.Split('\t').Select((t,i) => new { t, i }))
               if (cell.t.Length > lens[cell.i]) lens[cell.i] = cell.t.Length;

         // A divider spans the capped width plus the space on each side of a cell. E.g. with
         // maxColLen 5 and a longest cell of 8, the divider is 7 dashes, and Convert pads the cell
         // to 8 and then cuts it back to 5.
         var divs = lens.Select(cap).Select(l => new string('─', l+2)).ToArray();
         
         string top = "┌"+String.Join("┬", divs)+"┐";
         yield return top;

         string   Convert(string t, int i) => Trunc(Esc(t).PadRight(lens[i]), maxColLen);
         IEnumerable<string> bottom = new[] { "└"+String.Join("┴", divs)+"┘" };
         // maxRows counts the header too, so maxRows 3 shows the header and two data rows; the
         // bottom border is emitted either way.
         foreach (var entry in tabJoinedLines
                     .Select((row,i) => new { r = row, i })
                     .Take(maxRows??Int32.MaxValue)) 
         {  string[] cells     = entry.r.Split('\t').Select(Convert).ToArray();
            string   midLine   = "│ "+String.Join(" │ ", cells)+" │";
         
            yield return midLine;
            // Only row 0, the header, is followed by a crossing divider.
            if (entry.i == 0)
            {  string divCross =  String.Join("┼", divs);
               yield return "├"+divCross+"┤";
            }
         }
      
         foreach (var line in bottom)
            yield return line;
      }

      public static string Sample(this byte[] buffer, int sampleLength = 32)
      {  if (sampleLength < 1) throw new ArgumentOutOfRangeException(nameof(sampleLength), "Length must be greater than zero");
         if (buffer == null) return null;
         // toss is how many bytes the middle gap would hide, and below 8 the whole buffer is shown
         // instead. E.g. 100 bytes with sampleLength 32 give toss 36: the prefix <100>, 64 hex
         // digits, …◄36►…, then 64 more.
         int toss = buffer.Length - 2*sampleLength;
         if (toss < 8)
            return $"<{buffer.Length}>{BitConverter.ToString(buffer).Replace("-", "")}";

         string head = BitConverter.ToString(buffer.Take(sampleLength).ToArray()).Replace("-", "");
         string mid = $"…◄{toss}►…";
         string tail = BitConverter.ToString(buffer.Skip(buffer.Length-sampleLength).ToArray()).Replace("-", "");
         return $"<{buffer.Length}>{head}{mid}{tail}";
      }

      public static string Sample(this string value, int sampleLength = 40)
      {  if (sampleLength < 1) throw new ArgumentOutOfRangeException(nameof(sampleLength), "Length must be greater than zero");
         if (value == null) return null;
         // Same rule as the byte version but with no length prefix. A 100-char string with
         // sampleLength 40 keeps 40 chars at each end around …◄20►…, and anything under 88 chars
         // is returned whole.
         int toss = value.Length - 2*sampleLength;
         if (toss < 8)
            return value;

         string head = value.Substring(0, sampleLength);
         string mid = $"…◄{toss}►…";
         string tail = value.Substring(value.Length-sampleLength);
         return $"{head}{mid}{tail}";
      }

      /// <summary>
      /// The cast keeps the two's complement bits, so -1 prints as 32 ones.
      /// </summary>
      public static string Bits(this int value)  => Bits((uint)value);
      /// <summary>
      /// Each Insert shifts the later positions by one, which is why the offsets are 8, 17 and 26;
      /// the result is four dash-separated groups of eight bits.
      /// </summary>
      [CLSCompliant(false)] public static string Bits(this uint value) => Convert.ToString(value,2).PadLeft(32,'0').Insert(8, "-").Insert(17, "-").Insert(26, "-");

      public static string Bits(this long value) => Bits((ulong)value);
      [CLSCompliant(false)] public static string Bits(this ulong value)
      {  var sb = new StringBuilder(64+64/8-1);
         // The mask starts at the top bit and moves right, so bits are written most significant
         // first, with a dash before every eighth bit after the first. The capacity is 64 digits
         // plus 7 dashes.
         ulong mask = 0x8000000000000000ul;
         for (int i=0; i < 64; mask>>=1, i++)
         {  if (i>0 && i%8==0) sb.Append("-");
            sb.Append((value&mask) != 0 ? "1":"0");
         }
         return sb.ToString();
      }


      /// <summary>
      /// Byte arrays become hex, one-dimensional arrays become a comma list of escaped elements,
      /// other ranks get only a «RankN» marker, and all other values use ToString.
      /// </summary>
      static string TablizeObj(object value, int? maxColLen)
      {  if (value == null) return null;
         string   safe     = value.ToString();
         if (value is byte[] bytes)
            safe = BitConverter.ToString(bytes).Replace("-", "");
         else if (value is Array arr)
         {  if (arr.Rank == 1)
                safe = String.Join(",", Enumerable.Range(0, arr.Length).Select(i => arr.GetValue(i)).Select(v => Esc(v?.ToString())));
            else safe = $"«Rank{arr.Rank}»";
         }

         // With a null maxColLen the lifted comparison is false, so nothing is cut.
         if (safe.Length > maxColLen)
            safe = safe.Substring(0, maxColLen.Value);
  
         return safe.Replace("\t", "▫");
      }
   
      /// <summary>
      /// Control characters up to \x1F, line breaks and tabs included, become ▫ so they cannot
      /// break the table layout.
      /// </summary>
      static string Esc(string s) => s == null ? null : Regex.Replace(s, @"[\00-\x0A\x0B\x0C\x0D-\x1F]", "▫");

      static string Trunc(string s, int? maxlen)
      {  if (s == null) return s;
         // A null maxlen leaves the string as it is.
         if (maxlen == null || s.Length <= maxlen) return s;
         return s.Substring(0, maxlen.Value);
      }

   }
}
