/*
 * Splits a command line into leading positional arguments and slash switches. Each switch owns the
 * arguments that follow it, up to the next switch. Parse does all the work once, and the accessors
 * only look up the resulting arrays by switch name, which is case-sensitive.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Talritix.Common.Basic
{
   public class SimpleParse
   {
     public string[]   Positionals { get; private set; }
      public Switch[]   Switches   { get; private set; }

      public static SimpleParse Parse(params string[] args)
      {  var t = new SimpleParse();
         // A null args array leaves Positionals and Switches null.
         if (args == null) return t;

         // Positionals stop at the first switch; plain arguments after any switch become that
         // switch's values.
         t.Positionals = args.TakeWhile(a => !IsSwitch(a)).ToArray();

         var indexed     = args.Select((a, i) => new {Arg = a, Ix = i});
         var switchArgs  = indexed.Select(x => new { M = SwitchReg.Match(x.Arg), x.Ix }).Where(y => y.M.Success).ToArray();

         // NextIx is the index of the following switch, or args.Length for the last one, so Take
         // gets exactly the arguments in between. E.g. a switch at 2 with the next at 4 takes one
         // value.
         var flatted = 
            from x in switchArgs.Select((x, i) => new {x.M, x.Ix, NextIx = switchArgs.ElementAtOrDefault(i + 1)?.Ix ?? args.Length})
            select new 
            {  Parity= x.M.Groups[1].Value == "+" ? true
                     : x.M.Groups[1].Value == "-" ? false 
                     : (bool?)null
            ,  Name  = x.M.Groups[2].Value
            ,  Values= args.Skip(x.Ix + 1)
                        .Take(x.NextIx - x.Ix - 1)
                        .ToArray()
            };

         // Repeated switches merge: groups keep the order of first appearance, parity comes from
         // the last occurrence, and values are concatenated. E.g. a b /x 1 /-y /x 2 gives
         // positionals a, b, switch x with null parity and values 1, 2, and switch y with parity
         // false and no values.
         t.Switches = (from x in flatted group x by x.Name into same
                       select new Switch
                       (  (from s in same select s.Parity).Last()
                       ,  same.Key
                       ,  (from s in same from v in s.Values select v).ToArray()
                       )).ToArray();
         return t;
      }
      /// <summary>
      /// A switch is a slash, an optional + or -, and then a name of letters and digits or a ?.
      /// </summary>
      static readonly Regex SwitchReg = new Regex(@"^/([+-]?)([a-zA-Z0-9]+|\?)$");
      internal static bool IsSwitch(string value) => SwitchReg.IsMatch(value) || value == @"/?";

      /// <summary>
      /// True only for a lone /? with no positionals and no values.
      /// </summary>
      public bool      IsHelp           => Positionals.Length == 0 && Switches.Length == 1 && Switches[0].Name == "?" && Switches[0].Values.Length == 0;
      public bool      IsEmpty          => Positionals.Length == 0 && Switches.Length == 0;

      public int       PositionalCount  => Positionals.Length;
      public string    GetPositional(int            index) => Positionals.ElementAtOrDefault(index);
      public int?      GetPositionalInt(int         index) => int.TryParse(GetPositional(index), out int      result) ? result : (int?)null;

      public int       SwitchCount      => Switches.   Length;
      public bool      HasSwitch(string name)   => Switches.Any(s => s.Name == name);
      /// <summary>
      /// Returns the first value, or null when the switch is absent or has no values; the Int and
      /// Double variants also return null when the value doesn't parse.
      /// </summary>
      public string    GetSwitch(string name)   => Switches.FirstOrDefault(s => s.Name == name)?.Values.FirstOrDefault();
      /// <summary>
      /// Unlike the other lookups, this throws when no switch has the name.
      /// </summary>
      public Switch    GetSwitchData(string name)=> Switches.First(s => s.Name == name);
      public int?      GetSwitchInt(string name)=> int.   TryParse(GetSwitch(name), out int      result) ? result : (int?)null;
      public double?   GetSwitchDouble(string name)=> double.TryParse(GetSwitch(name), out double result) ? result : (double?)null;

      public string    GetSwitchValue (string name, int index) => Switches.FirstOrDefault(s => s.Name == name)?.Values.ElementAtOrDefault(index);
      public int?      GetSwitchValueInt(string name, int index) => int.TryParse(GetSwitchValue(name, index), out int result) ? result : (int?)null;

      public string[]  GetSwitchValues (string name)           => Switches.FirstOrDefault(s => s.Name == name)?.Values;

   }

   public sealed class Switch
   {  public Switch(bool? parity, string name, string[] values) { Parity = parity; Name = name; Values = values; }
      public string      Name   { get; }
      public bool?       Parity { get; }
      public string[]    Values { get; }
   }
}
