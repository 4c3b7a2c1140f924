using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Globalization;

namespace Talritix.NSettings
{
	/// <summary>
	/// Base class encapsulating common functionality.
	/// </summary>
	public abstract class BaseProcessor : ISettingsProcessor
	{
		#region Protected Core Methods

		/// <summary>
		/// Save a known type (byte[], bool, datetime, decimal, double, float, guid, int, long, string, string[])
		/// by the name group and key. This is only called through the generic Put. Subclasses cannot extend the generic
		/// but must use the supported types, possibly by encoding another type as, say, bool.
		/// </summary>
		/// <param name="group">Group or category of setting (.NET will escape this)</param>
		/// <param name="key">Key for the setting (.NET will escape this).</param>
		/// <param name="value">Any supported setting type to store (string, int[], bool, int, long, decimal, double, float, DateTime, Guid, byte[])</param>
		protected abstract void SaveCore(string group, string key, object value);

		/// <summary>
		/// Retrieve a string from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract string GetCoreString(string group, string key, string fallback);

		/// <summary>
		/// Retrieve a string array from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract string[] GetCoreStrings(string group, string key, string[] fallback);

		/// <summary>
		/// Retrieve an int array from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract int[] GetCoreInts(string group, string key, int[] fallback);

		/// <summary>
		/// Retrieve a long array from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract long[] GetCoreLongs(string group, string key, long[] fallback);

		/// <summary>
		/// Retrieve a Boolean from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract bool? GetCoreBool(string group, string key, bool? fallback);

		/// <summary>
		/// Retrieve an int from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract int? GetCoreInt(string group, string key, int? fallback);

		/// <summary>
		/// Retrieve a long from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract long? GetCoreLong(string group, string key, long? fallback);

		/// <summary>
		/// Retrieve a decimal from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract decimal? GetCoreDecimal(string group, string key, decimal? fallback);

		/// <summary>
		/// Retrieve a double from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract double? GetCoreDouble(string group, string key, double? fallback);

		/// <summary>
		/// Retrieve a float from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract float? GetCoreFloat(string group, string key, float? fallback);

		/// <summary>
		/// Retrieve a DateTime from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract DateTime? GetCoreDateTime(string group, string key, DateTime? fallback);

		/// <summary>
		/// Retrieve a Guid from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract Guid? GetCoreGuid(string group, string key, Guid? fallback);

		/// <summary>
		/// Retrieve a byte array from the settings source. If not found return fallback.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract byte[] GetCoreBuffer(string group, string key, byte[] fallback);

		/// <summary>
		/// Retrieve a type T from the settings source. T must be one of the known types:
		/// byte[], bool, datetime, decimal, double, float, guid, int, long, string, string[]
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <param name="fallback"></param>
		/// <returns></returns>
		protected abstract T GetCore<T>(string group, string key, T fallback);

		/// <summary>
		/// List all the groups that have one or more keys.
		/// </summary>
		/// <returns></returns>
		protected abstract string[] ListGroupsCore();

		/// <summary>
		/// List all the keys in the specified group.
		/// </summary>
		/// <param name="group">Group or category to list all the keys in</param>
		/// <returns></returns>
		protected abstract string[] ListKeysCore(string group);

		/// <summary>
		/// Checks whether the settings group or category exists.
		/// </summary>
		/// <param name="group">Group or category to test for its existence.</param>
		/// <returns>true if exists and at least one non-deleted key exists, otherwise false</returns>
		protected abstract bool ContainsGroupCore(string group);

		/// <summary>
		/// Checks whether the settings group or category and key exists.
		/// </summary>
		/// <param name="group">Group or category to test for its existence. This includes standard group nesting using the "/" character.</param>
		/// <param name="key">The settings key to test for its existence.</param>
		/// <returns>true if exists and key exists in group, otherwise false</returns>
		protected abstract bool ContainsKeyCore(string group, string key);

		/// <summary>
		/// Delete all settings keys and ultimately groups. (NOTE: Even though records are deleted this should not be considered proper deletion, marking as deleted instead so that export doesn't miss this.)
		/// </summary>
		protected abstract void DeleteAllCore();

		/// <summary>
		/// Delete a settings key by name in the specified group or category.
		/// </summary>
		/// <param name="group">Group or category to delete a settings key from.</param>
		/// <param name="key">Key of the settings name to delete.</param>
		/// <returns>true if existed and deleted, otherwise false.</returns>
		protected abstract bool DeleteKeyCore(string group, string key);

		/// <summary>
		/// Delete a group by its name.
		/// </summary>
		/// <param name="group">Group or category to delete. Warning: this deletes all subnested groups keys as well.</param>
		/// <returns>true if existed and deleted, otherwise false.</returns>
		protected abstract bool DeleteGroupCore(string group);

		/// <summary>
		/// Can be overridden to handle platform-specific handling of the group string.
		/// </summary>
		/// <param name="plainGroup"></param>
		/// <returns></returns>
		protected virtual string CanonicalGroupCore(object plainGroup)
		{
			// A null group stays null so that each subclass decides what a null group means. Every
			// other object is reduced to its ToString form.
			if (plainGroup == null)
			{
				return null;
			}

			return plainGroup.ToString();
		}

		/// <summary>
		/// Can be overridden to handle platform-specific handling of the key string.
		/// </summary>
		/// <param name="plainKey"></param>
		/// <returns></returns>
		protected virtual string CanonicalKeyCore(object plainKey)
		{
			// Null passes through here. Callers that need a non-null key go through InspectKey,
			// which throws first.
			if (plainKey == null)
			{
				return null;
			}

			return plainKey.ToString();
		}

		/// <summary>
		/// Called from Export and gathers '<argument/>' elements. If there are none then return null.
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<XElement> GetCoreExportArgumentElements()
		{
			// By default there are no arguments, so Export leaves out the arguments element.
			return null;
		}

		/// <summary>
		/// This gathers all settings '<setting/>' elements in one list as Export is used to export settings data.
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<XElement> GetCoreExportElements()
		{
			// By default there are no settings elements, so Export leaves out the settings
			// element.
			return null;
		}

		#endregion

		#region ISettingsProcessor Implementation

		/// <summary>
		/// Put any supported type (byte[], bool, bool?, datetime, datetime?, decimal, decimal?, double, double?, float, float?, guid, guid?,
		/// int, int?, long, long?, string, string[]) into the settings source. Excepting strings, any scalar supports null. If a scalar is null
		/// it is deleted. We think this is a sensible and consistent approach.
		/// BEWARE: If the underlying source does not support nulls, you must return a reasonable representation of null.  For example,
		/// if int null and your underlying source does not support nulls (such as SQL or silly XML settings stores),
		/// call DeleteKey instead of SaveCore.
		/// </summary>
		/// <param name="group">Group or category of setting (without the backslash being used as folder group separator)</param>
		/// <param name="key">Key of setting</param>
		/// <param name="value">Any supported setting type to store (byte[], bool, datetime, decimal, double, float, guid, int, long, string, string[])</param>
		public void Put(object group, object key, object value)
		{
			// The group is canonicalised but not null-checked, so a null group reaches SaveCore as
			// null. The value is passed as given, and null handling is left to SaveCore.
			SaveCore(CanonicalGroupCore(group), InspectKey(key), value);
		}

		/// <summary>
		/// Get a string setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting/key to retrieve.</param>
		/// <returns>String setting retrieved or null if not found</returns>
		public string Get(object group, object key)
		{
			// Passing null as the fallback lets a missing string be told apart from a stored one.
			return GetCoreString(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a string setting value with a fallback value. Although we return a non-null fallback, null fallbacks are allowed.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Needn't be non-null.</param>
		/// <returns>Settings value as string if found, fallback if not.</returns>
		public string Get(object group, object key, string fallback)
		{
			return GetCoreString(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// Get a string array setting as a string array. Returns the fallback if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found in store. Doesn't need to be non-null.</param>
		/// <returns>Retrieved setting or the fallback if not found</returns>
		public string[] GetStrings(object group, object key, string[] fallback)
		{
			return GetCoreStrings(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// Xml fails on nulls in string arrays. Store an alternate representation, e.g. __nil__. Call FromSafeStringArray.
		/// </summary>
		/// <param name="value">String array with null items stored as "__nil__", so Xml can handle it in a native string array!</param>
		/// <returns></returns>
		public static string[] ToSafeStringArray(string[] value)
		{
			// An item already equal to the token could not be told apart from an encoded null on
			// the way back, so such input throws NotSupportedException. A null array throws from
			// Any before any check.
			if (value.Any(s => s == HackNullToken))
			{
				throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture,
					"Put a string array when any item contains the null token '{0}'",
					HackNullToken));
			}

			// Nulls are swapped for the token, and FromSafeStringArray reverses this. {"x", null}
			// becomes {"x", "__nil__"}.
			return value.Select(s => s ?? HackNullToken).ToArray();
		}

		/// <summary>
		/// Xml fails on nulls in string arrays. Call ToSafeStringArray first.
		/// </summary>
		/// <param name="value">String array processed by ToSafeStringArray before using with Xml</param>
		/// <returns></returns>
		public static string[] FromSafeStringArray(string[] value)
		{
			// Only items exactly equal to the token become null. This is the inverse of
			// ToSafeStringArray.
			return value.Select(s => s == HackNullToken ? null : s).ToArray();
		}

		/// <summary>
		/// CSV or similar approach. Some say Xml cannot handle nulls in a string array, but it can handle | as string array separator,
		/// for instance if it's a scalar, nvarchar for SQL type, or string for Xml...
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public static string MultiStringJoin(string[] values)
		{
			if (values == null)
			{
				return null;
			}

			// The joiner may not appear inside any item, or MultiStringSplit would cut that item
			// in two. Null items are skipped by the null-conditional check and are encoded below.
			if (values.Any(v => v?.Contains(HackJoiner) ?? false))
			{
				throw new ArgumentException(string.Format("String array value contains the reserved join character {0}", HackJoiner));
			}

			// An item equal to the null token would come back as null after splitting, so it is
			// refused rather than silently changed.
			if (values.Any(v => v == HackNullToken))
			{
				throw new ArgumentException(string.Format("String array value contains the reserved null token {0}", HackNullToken));
			}

			// Nulls become the token, so {"a", null, "b"} joins to "a|__nil__|b" and splits back
			// to the same three items.
			var valuesEncoded = values.Select(v => v ?? HackNullToken);

			return string.Join(HackJoiner, valuesEncoded);
		}

		/// <summary>
		/// CSV or similar approach. Some say Xml cannot handle nulls in a string array, but it can handle | as string array separator,
		/// for instance if it's a scalar, nvarchar for SQL type, or string for Xml...
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string[] MultiStringSplit(string value)
		{
			if (value == null)
			{
				return null;
			}

			// Every joiner character starts a new item. Empty items survive, so "a||b" gives {"a",
			// "", "b"}.
			var values = value.Split(HackJoiner.ToCharArray());

			// Only an exact match of the token maps back to null. Any other text is returned
			// unchanged.
			return values.Select(s => s == HackNullToken ? null : s).ToArray();
		}

		/// <summary>
		/// Get an integer array setting as an integer array. Returns the fallback if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found in store. Doesn't need to be non-null.</param>
		/// <returns>Retrieved setting or the fallback if not found</returns>
		public int[] GetInts(object group, object key, int[] fallback)
		{
			return GetCoreInts(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// Get a long array setting as a long array. Returns the fallback if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found in store. Doesn't need to be non-null.</param>
		/// <returns>Retrieved setting or the fallback if not found</returns>
		public long[] GetLongs(object group, object key, long[] fallback)
		{
			return GetCoreLongs(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// Get a Boolean setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Boolean setting retrieved or null if not found</returns>
		public bool? GetBool(object group, object key)
		{
			// A null fallback makes a missing key come back as null rather than a default value.
			return GetCoreBool(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a Boolean setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as bool if found, fallback if not.</returns>
		public bool GetBool(object group, object key, bool fallback)
		{
			// The non-null fallback is passed down so that a missing setting comes back as that
			// fallback. GetCoreBool must therefore return a value whenever the fallback is
			// non-null, or .Value throws InvalidOperationException.
			return GetCoreBool(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get an Int32 setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Int32 setting retrieved or null if not found</returns>
		public int? GetInt(object group, object key)
		{
			return GetCoreInt(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve an Int32 setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as int if found, fallback if not.</returns>
		public int GetInt(object group, object key, int fallback)
		{
			// As with GetBool, .Value relies on GetCoreInt returning the non-null fallback when
			// the key is missing.
			return GetCoreInt(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get an Int64 setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Int64 setting retrieved or null if not found</returns>
		public long? GetLong(object group, object key)
		{
			return GetCoreLong(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve an Int64 setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as long if found, fallback if not.</returns>
		public long GetLong(object group, object key, long fallback)
		{
			return GetCoreLong(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a Decimal setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Decimal setting retrieved or null if not found</returns>
		public decimal? GetDecimal(object group, object key)
		{
			return GetCoreDecimal(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a Decimal setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as decimal if found, fallback if not.</returns>
		public decimal GetDecimal(object group, object key, decimal fallback)
		{
			return GetCoreDecimal(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a double setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Double setting retrieved or null if not found</returns>
		public double? GetDouble(object group, object key)
		{
			return GetCoreDouble(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a Double setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as double if found, fallback if not.</returns>
		public double GetDouble(object group, object key, double fallback)
		{
			return GetCoreDouble(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a Float setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Float setting retrieved or null if not found</returns>
		public float? GetFloat(object group, object key)
		{
			return GetCoreFloat(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a Float setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as float if found, fallback if not.</returns>
		public float GetFloat(object group, object key, float fallback)
		{
			return GetCoreFloat(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a DateTime setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>DateTime setting retrieved or null if not found</returns>
		public DateTime? GetDateTime(object group, object key)
		{
			return GetCoreDateTime(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a DateTime setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as DateTime if found, fallback if not.</returns>
		public DateTime GetDateTime(object group, object key, DateTime fallback)
		{
			return GetCoreDateTime(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a Guid setting value. Returns null if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <returns>Guid setting retrieved or null if not found</returns>
		public Guid? GetGuid(object group, object key)
		{
			return GetCoreGuid(CanonicalGroupCore(group), InspectKey(key), null);
		}

		/// <summary>
		/// Retrieve a Guid setting value with a fallback value.
		/// </summary>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found. Maybe non-null.</param>
		/// <returns>Settings value as Guid if found, fallback if not.</returns>
		public Guid GetGuid(object group, object key, Guid fallback)
		{
			return GetCoreGuid(CanonicalGroupCore(group), InspectKey(key), fallback).Value;
		}

		/// <summary>
		/// Get a byte array setting. Returns the fallback if not found.
		/// </summary>
		/// <param name="group">Group or category of the setting.</param>
		/// <param name="key">Key or name of the setting to retrieve.</param>
		/// <param name="fallback">Fallback to return if setting not found in store. Doesn't need to be non-null.</param>
		/// <returns>Retrieved setting or the fallback if not found</returns>
		public byte[] GetBuffer(object group, object key, byte[] fallback)
		{
			return GetCoreBuffer(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// Get a consistently named settingss value. Internally, get looks for the best storage type for the requested type first.
		/// </summary>
		/// <typeparam name="T">Type of setting to retrieve. Nullable or not.</typeparam>
		/// <param name="group">Group or category of setting to retrieve.</param>
		/// <param name="key">Settings key or name to retrieve.</param>
		/// <param name="fallback">Fallback setting to return value is not found.</param>
		/// <returns>Setting retrieved if found, otherwise the fallback value whcih may be null.</returns>
		public T Get<T>(object group, object key, T fallback)
		{
			// The fallback's static type T selects what GetCore must produce. Nullable and
			// non-nullable forms are both allowed.
			return GetCore(CanonicalGroupCore(group), InspectKey(key), fallback);
		}

		/// <summary>
		/// List all the groups that have one or more keys.
		/// </summary>
		/// <returns></returns>
		public string[] ListGroups()
		{
			// The group list comes straight from the subclass without any canonical form applied.
			return ListGroupsCore();
		}

		/// <summary>
		/// List the keys for the group specified.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public string[] ListKeys(object group)
		{
			// A null group is passed through unchanged, so ListKeysCore decides what it lists for
			// it.
			return ListKeysCore(CanonicalGroupCore(group));
		}

		/// <summary>
		/// Return true if the specified group has at least one key in it.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool ContainsGroup(object group)
		{
			return ContainsGroupCore(CanonicalGroupCore(group));
		}

		/// <summary>
		/// Return true if the key in the specified group exists.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(object group, object key)
		{
			// Here the key goes straight to CanonicalKeyCore rather than through InspectKey. A
			// null key is not rejected here; it reaches ContainsKeyCore as null.
			return ContainsKeyCore(CanonicalGroupCore(group), CanonicalKeyCore(key));
		}

		/// <summary>
		/// Delete all keys in the specified group.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public bool DeleteGroup(object group)
		{
			// Whether nested groups are removed as well depends on DeleteGroupCore.
			return DeleteGroupCore(CanonicalGroupCore(group));
		}

		/// <summary>
		/// Delete the specified key in the specified group.
		/// </summary>
		/// <param name="group"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool DeleteKey(object group, object key)
		{
			// The key is checked by InspectKey as it is for Put, so deleting with a null key
			// throws.
			return DeleteKeyCore(CanonicalGroupCore(group), InspectKey(key));
		}

		/// <summary>
		/// Delete all settings.
		/// </summary>
		public void DeleteAll()
		{
			// No group or key is canonicalised here; the whole store is passed to DeleteAllCore.
			DeleteAllCore();
		}

		/// <summary>
		/// Prepare an Xml for each settings source that can be parsed back and used for MergeXml, below. Only one merge
		/// source is supported currently, although multiple sources are expected soon.
		/// </summary>
		/// <returns>Xml element that can be parsed back with merge.</returns>
		public XElement Export()
		{
			// Both gatherers may return null. A null result leaves out its wrapper element,
			// because XElement ignores null content.
			var arguments = GetCoreExportArgumentElements();
			var settings = GetCoreExportElements();
			var assembly = this.GetType().Assembly;

			// The processor block records where and when the export was made: the concrete type
			// name, its assembly version, machine, user, OS and the current UTC time. As a result,
			// two exports of the same settings never compare equal.
			return new XElement("export",
											new XElement("processor",
														 new XElement("name", this.GetType().Name),
														 new XElement("version", assembly.GetName().Version),
														 new XElement("machine", Environment.MachineName),
														 new XElement("userName", Environment.UserName),
														 new XElement("osVersion", Environment.OSVersion),
														 new XElement("utc", DateTime.UtcNow)),
											arguments == null ? null : new XElement("arguments", arguments),
										   settings == null ? null : new XElement("settings", settings));
		}

		#endregion

		#region Public and private support methods

		/// <summary>
		/// Encode the buffer, for instance.
		/// Could be a base-64 encoding or a binhex encoding, up to you.
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public static string EncodeBufferToBinhex(byte[] buffer)
		{
			if (buffer == null)
			{
				return null;
			}

			// BitConverter gives upper-case hex pairs split by dashes, so stripping the dashes
			// leaves two characters per byte: {0x0A, 0xFF} becomes "0AFF", and an empty buffer
			// becomes an empty string.
			return BitConverter.ToString(buffer).Replace("-", "");
		}

		/// <summary>
		/// Decode the value to a buffer, for instance.
		/// Might be base-64, binhex or something else if you wish.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static byte[] DecodeBufferFromBinhex(string value)
		{
			if (value == null)
			{
				return null;
			}

			// The value is read two characters at a time, and integer division drops a trailing
			// odd character: "0AFFB" yields the pairs "0A" and "FF" only. An empty string yields
			// an empty buffer.
			var pairs = Enumerable.Range(0, value.Length / 2).Select(i => value.Substring(i * 2, 2));
			// Each pair is parsed as base 16, so lower- and upper-case digits both decode. A pair
			// that is not hex makes Convert.ToByte throw FormatException.
			return pairs.Select(s => Convert.ToByte(s, 16)).ToArray();
		}

		/// <summary>
		/// Encode a bool as an int for file storage, say.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static int EncodeBoolToInt(bool b)
		{
			// True is stored as 1 and false as 0.
			return b ? 1 : 0;
		}

		/// <summary>
		/// Decode a bool value from an int.
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public static bool DecodeBoolFromInt(int i)
		{
			// Any non-zero value decodes to true, so both 1 and -1 read back as true.
			return i != 0;
		}

		#endregion

		#region Implementation detail

		/// <summary>
		/// These values are part of the stored format. Changing either one stops earlier encoded
		/// strings from decoding to the same arrays.
		/// </summary>
		private const string HackNullToken = "__nil__";
		private const string HackJoiner = "|";

		/// <summary>
		/// Every public path that reads, writes or deletes by key goes through here. A null key
		/// fails fast with ArgumentNullException instead of reaching a subclass store.
		/// </summary>
		private string InspectKey(object key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			// Once null is ruled out, the key is formatted by the overridable canonical form, so
			// subclasses see only strings.
			return CanonicalKeyCore(key);
		}

		#endregion
	}
}
