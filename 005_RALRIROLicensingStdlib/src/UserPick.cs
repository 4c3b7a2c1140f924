/*
 * Holds a user choice with a data location and display fields, but equality and hashing use only
 * Id.
 */
using System;

namespace RALRIRO.Licensing.Stdlib;

public sealed class UserPick : IEquatable<UserPick>
{
	public DataLocationType DataLocation { get; set; }

	public string Id { get; set; }

	public string Name { get; set; }

	public string ShowEntities { get; set; }

	public bool Equals(UserPick other)
	{
		if (other == null)
		{
			return false;
		}
		if (this == other)
		{
			return true;
		}
		return Id == other.Id;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as UserPick);
	}

	public override int GetHashCode()
	{
		// A null Id hashes to 0, which agrees with Equals treating two null Ids as equal.
		return Id?.GetHashCode() ?? 0;
	}
}
