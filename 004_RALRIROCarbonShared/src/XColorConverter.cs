namespace RALRIRO.Carbon.Shared
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Used to convert to and from string representations of colours.
    /// </summary>
    public sealed class XColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only string conversion is supported in both directions.
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        /// <summary>
        /// Convert from colour to string.
        /// </summary>
        /// <param name="context">As per generic API.</param>
        /// <param name="culture">As per generic API.</param>
        /// <param name="value">Value to convert.</param>
        /// <param name="destinationType">As per generic API.</param>
        /// <returns>string representation.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The string comes from the colour's own ToString, so that method has to give text
            // that XColor.FromString can read back.
            return value.ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A value that is not a string throws an InvalidCastException here instead of a
            // NotSupportedException.
            return XColor.FromString((string)value);
        }
    }
}
