using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace RALRIRO.Licensing.Stdlib
{
	public static class LicensingUtility
	{

		private static readonly char[] BadSimpleBlobChars = Path.GetInvalidFileNameChars();

		/// <summary>
		/// Slash is kept legal here so a full name can carry folder segments.
		/// </summary>
		private static readonly char[] BadFullBlobChars = Path.GetInvalidFileNameChars().Except("/".ToCharArray()).ToArray();

		/// <summary>
		/// Spaces become hyphens, then the text is lower-cased. Other characters are dropped, outer
		/// hyphens are trimmed and hyphen runs are collapsed. Null, or input left empty, gives
		/// null. Example: "My Job!" becomes "my-job".
		/// </summary>
		public static string MakeContainerName(string input)
		{
			if (input == null)
			{
				return null;
			}
			input = input.Replace(" ", "-");
			input = input.ToLower();
			input = Regex.Replace(input, "[^a-z0-9-]", "").Trim("-".ToCharArray());
			// One pass only halves each run, so it repeats until no double hyphen remains.
			while (input.Contains("--"))
			{
				input = input.Replace("--", "-");
			}

			return input.Length == 0 ? null : input;
		}

		/// <summary>
		/// True when the converted form has 3 to 63 characters; the input itself need not already
		/// be valid.
		/// </summary>
		public static bool IsContainerName(string input)
		{
			var converted = MakeContainerName(input);
			return converted != null && converted.Length >= 3 && converted.Length <= 63;
		}

		public static bool IsValidAccountName(string name)
		{
			name ??= "";
			return Regex.IsMatch(name, "^[a-z][a-z0-9]{2,62}$");
		}

		public static bool IsValidContainerName(string name)
		{
			name ??= "";
			return Regex.IsMatch(name, "(?=^.{3,63}$)(?!.*--)[a-z0-9][a-z0-9-]*[a-z0-9]$");
		}

		public static bool IsValidSimpleBlobName(string name)
		{
			return name != null && name.Length > 0 && name.Length < 128 && !name.Intersect(BadSimpleBlobChars).Any();
		}

		public static bool IsValidFullBlobName(string name)
		{
			return name != null && name.Length > 0 && name.Length < 256 && !name.Intersect(BadFullBlobChars).Any() &&
			       !name.Contains("//");
		}

	}
}
