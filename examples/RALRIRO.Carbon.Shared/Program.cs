/*
 * Applies each dotpath=value argument to an XDisplayProperties and prints the serialised text for
 * just those paths. It then reads that text into a second object and reports whether the two full
 * serialisations match.
 */
namespace RALRIRO.Carbon.Shared.Example
{
    using System;
    using System.Linq;

    /// <summary>
    /// Usage: dotpath=value ... (for example Titles.Name.Font.Color=ff0000 Decimals.Percents=1)
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var props = new XDisplayProperties();
            // Splits at the first '=' only, so "a=b=c" gives path "a" and value "b=c". An argument
            // with no '=' gets value "".
            var pairs = args.Select(a => a.Split('=', 2)).ToArray();
            foreach (var pair in pairs)
            {
                props.DeserializeProp(pair[0], pair.ElementAtOrDefault(1) ?? "");
            }
            // Passes the given paths joined with ';', for example
            // "Titles.Name.Font.Color;Decimals.Percents".
            var text = props.Serialize(string.Join(";", pairs.Select(p => p[0])));
            Console.WriteLine(text);

            var copy = new XDisplayProperties(text);
            Console.WriteLine(copy.Serialize() == props.Serialize() ? "Read back: same" : "Read back: different");
            return 0;
        }
    }
}
