namespace RALRIRO.Carbon.Shared
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// A colour held as alpha, red, green and blue bytes.
    /// </summary>
    [TypeConverter(typeof(XColorConverter))]
    public struct XColor
    {
        private readonly uint argb;

        private XColor(uint argb)
        {
            this.argb = argb;
        }

        /// <summary>
        /// Opaque black.
        /// </summary>
        public static XColor Black => new XColor(0xFF000000);

        /// <summary>
        /// Opaque white.
        /// </summary>
        public static XColor White => new XColor(0xFFFFFFFF);

        /// <summary>
        /// Reads "RRGGBB" as an opaque colour or "AARRGGBB", hex digits in either case.
        /// </summary>
        /// <param name="value">The hex text.</param>
        /// <returns>The colour.</returns>
        /// <exception cref="FormatException">The text is not six or eight hex digits.</exception>
        public static XColor FromString(string value)
        {
            if ((value?.Length != 6 && value?.Length != 8) || !uint.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint parsed))
                throw new FormatException($"Colour '{value}' is not RRGGBB or AARRGGBB hex");
            return new XColor(value.Length == 6 ? 0xFF000000 | parsed : parsed);
        }

        /// <summary>
        /// The colour as "AARRGGBB", which FromString reads back.
        /// </summary>
        public override string ToString() => argb.ToString("X8", CultureInfo.InvariantCulture);
    }
}
