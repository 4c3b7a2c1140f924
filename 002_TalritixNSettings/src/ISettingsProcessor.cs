using System;
using System.Xml.Linq;

namespace Talritix.NSettings
{
    /// <summary>
    /// A prototype information store that manages a nested terminology of settings.
    /// </summary>
    public interface ISettingsProcessor
    {
        /// <summary>
        /// Set the specified value, which may be null, for the specified group and key.
        /// Guarentees that parameters do not need to be of type string; their ToString()
        /// method output will be used if the parameter is not of type string.
        /// </summary>
        /// <param name='group'> The group, which may be null, to save. </param>
        /// <param name='key'> The key to save. </param>
        /// <param name='value'>
        /// The data to save. It may be null, of which the result is that the value is
        /// removed. A string[] and byte[] are specially handled; others are converted
        /// via TypeDescriptor.GetConverter(value).ConvertToInvariantString(value).
        /// If this object can't convert to a string via ConvertToInvariantString, the
        /// conversion will fail.
        /// </param>
        void Put(object group, object key, object value);

        /// <summary>
        /// Get the value for the specified key in the specified group.
        /// </summary>
        /// <returns>The value, or null.</returns>
        /// <param name='group'> A group; the value '__null__' is really the null group. </param>
        /// <param name='key'> A key. </param>
        string Get(object group, object key);
            
        /// <summary>
        /// Get the specified value, or a fallback value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name='group'> Group. </param>
        /// <param name='key'> Key. </param>
        /// <param name='fallback'> A value to return if the specified key is not found. </param>
        string Get(object group, object key, string fallback);

        /// <summary>
        /// Get the specified value or a fallback.
        /// </summary>
        /// <returns>A value.</returns>
        /// <param name='group'> A group. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        string[] GetStrings(object group, object key, string[] fallback);

        /// <summary>
        /// Get the specified value or a fallback.
        /// </summary>
        /// <returns>A value.</returns>
        /// <param name='group'> A group. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        int[] GetInts(object group, object key, int[] fallback);

        /// <summary>
        /// Get the specified value or a fallback.
        /// </summary>
        /// <returns>A value.</returns>
        /// <param name='group'> A group. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        long[] GetLongs(object group, object key, long[] fallback);

        /// <summary>
        /// Gets the bool value for the specified key, or a null if not found.
        /// </summary>
        /// <returns>True, false, or null.</returns>
        /// <param name='group'> Is a group, which should be one of the special types (string/enum/object). </param>
        /// <param name='key'> Is a key. </param>
        bool? GetBool(object group, object key);

        /// <summary>
        /// Gets the bool value for the specified key, or a fallback if not found.
        /// </summary>
        /// <returns>True or false.</returns>
        /// <param name='group'>Is a group, which should be one of the special types (string/enum/object).</param>
        /// <param name='key'>Is a key.</param>
        /// <param name='fallback'>A value to use if the specified key isn't found.</param>
        bool GetBool(object group, object key, bool fallback);

        /// <summary>
        /// Gets the specified value as an int, or a null.
        /// </summary>
        /// <returns>An int or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        int? GetInt(object group, object key);

        /// <summary>
        /// Gets the specified value as an int, or a fallback value.
        /// </summary>
        /// <returns>An int.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        int GetInt(object group, object key, int fallback);

        /// <summary>
        /// Gets the specified value as a long, or a null.
        /// </summary>
        /// <returns>A long or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        long? GetLong(object group, object key);

        /// <summary>
        /// Gets the specified value as a long, or a fallback value.
        /// </summary>
        /// <returns>A long.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        long GetLong(object group, object key, long fallback);

        /// <summary>
        /// Gets the specified value as a decimal, or a null.
        /// </summary>
        /// <returns>A decimal or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        decimal? GetDecimal(object group, object key);

        /// <summary>
        /// Gets the specified value as a decimal, or a fallback value.
        /// </summary>
        /// <returns>A decimal.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        decimal GetDecimal(object group, object key, decimal fallback);

        /// <summary>
        /// Gets the specified value as a double, or a null.
        /// </summary>
        /// <returns>A double or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        double? GetDouble(object group, object key);

        /// <summary>
        /// Gets the specified value as a double, or a fallback value.
        /// </summary>
        /// <returns>A double.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        double GetDouble(object group, object key, double fallback);

        /// <summary>
        /// Gets the specified value as a float, or a null.
        /// </summary>
        /// <returns>A float or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        float? GetFloat(object group, object key);

        /// <summary>
        /// Gets the specified value as a float, or a fallback value.
        /// </summary>
        /// <returns>A float.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        float GetFloat(object group, object key, float fallback);

        /// <summary>
        /// Gets the specified value as a DateTime, or a null.
        /// </summary>
        /// <returns>A DateTime or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        DateTime? GetDateTime(object group, object key);

        /// <summary>
        /// Gets the specified value as a DateTime, or a fallback value.
        /// </summary>
        /// <returns>A DateTime.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        DateTime GetDateTime(object group, object key, DateTime fallback);

        /// <summary>
        /// Gets the specified value as a GUID, or a null.
        /// </summary>
        /// <returns>A GUID or a null.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key . </param>
        Guid? GetGuid(object group, object key);

        /// <summary>
        /// Gets the specified value as a GUID, or a fallback value.
        /// </summary>
        /// <returns> A GUID.</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        Guid GetGuid(object group, object key, Guid fallback);

        /// <summary>
        /// Gets the specified value as a byte array, or a fallback value.
        /// </summary>
        /// <returns>A byte[].</returns>
        /// <param name='group'> A group, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to use if the specified key is not found. </param>
        byte[] GetBuffer(object group, object key, byte[] fallback);

        /// <summary>
        /// Generic method to get one of a few types from the settings store.
        /// T must be one of string, bool, int, long, decimal, double, float, DateTime, or Guid.
        /// </summary>
        /// <returns>A value of the type T, or the fallback.</returns>
        /// <param name='group'> A value, which may be null. </param>
        /// <param name='key'> A key. </param>
        /// <param name='fallback'> A value to return if the specified key is not found. </param>
        T Get<T>(object group, object key, T fallback);

        /// <summary>
        /// Gets a list of groups (which may contain null values).
        /// </summary>
        /// <returns>A list of groups, possibly including the null group.</returns>
        string[] ListGroups();

        /// <summary>
        /// Gets a list of known keys in a group.
        /// </summary>
        /// <returns>A list of keys.</returns>
        /// <param name='group'> A group, which may be null. </param>
        string[] ListKeys(object group);

        /// <summary>
        /// Determines if a group is in the store.
        /// </summary>
        /// <returns>True if the group is known to the data store; otherwise, false.</returns>
        /// <param name='group'> A group. </param>
        bool ContainsGroup(object group);

        /// <summary>
        /// Determines if a key is in the store, in some group.
        /// </summary>
        /// <returns>True if the key is known to the data store; otherwise, false.</returns>
        /// <param name='group'> A group. </param>
        /// <param name='key'> A key. </param>
        bool ContainsKey(object group, object key);

        /// <summary>
        /// Deletes all data from this data store. Implementations may have different guarentees,
        /// for example that they will clear in an ACID or BASE manner. Consult the documentation
        /// on the implementation.
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Deletes the specified group and all keys thus contained.
        /// WARNING: Implementations of this function have complex and different guarentees in
        /// regards to the Atomicity of the deletion. Transactional systems may serialize the
        /// delete as a single transaction; other systems may run the risk of iterating over a
        /// collection and deleting keys live.
        /// </summary>
        /// <param name='group'> A group, which may be null. </param>
        bool DeleteGroup(object group);

        /// <summary>
        /// Deletes the specified key from the store.
        /// </summary>
        /// <returns>False if the group or key are not found, otherwise true.</returns>
        /// <param name='group'> May be null. </param>
        /// <param name='key'> The key to delete. </param>
        bool DeleteKey(object group, object key);

        /// <summary>
        /// Outputs the settings processor instance and all known keys and values as
        /// an XML 1.0 XElement.
        /// </summary>
        XElement Export();
    }
}
