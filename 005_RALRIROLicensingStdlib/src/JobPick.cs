/*
 * Holds a selectable job whose equality and hash code depend on Id alone, so Name never affects
 * matching.
 */
using System;

namespace RALRIRO.Licensing.Stdlib;

public sealed class JobPick : IEquatable<JobPick>
{
	public string Id { get; set; }

	public string Name { get; set; }

	public bool Equals(JobPick other)
	{
		if (other == null)
		{
			return false;
		}
		if (this == other)
		{
			return true;
		}
		// Two instances that both have a null Id compare equal.
		return Id == other.Id;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as JobPick);
	}

	public override int GetHashCode()
	{
		return Id?.GetHashCode() ?? 0;
	}
}
