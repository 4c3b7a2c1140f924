/*
 * Opens one settings backend, XML file or registry, through ISettingsProcessor. It writes a
 * DateTime, an int, a bool, a string array and a byte array, then reads four of them back with
 * typed getters, each supplied with a default except GetDateTime.
 */
using System;

namespace Talritix.NSettings.Example
{
	/// <summary>
	/// Usage: &lt;file.xml&gt; | /registry. Puts a few values, reads them back and prints Export().
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: <file.xml> | /registry");
				return 1;
			}
			// The cast gives both branches of the conditional a common type; from here on the
			// backend is used only through the interface.
			ISettingsProcessor settings = args[0] == "/registry" ? (ISettingsProcessor)new RegistrySettings() : new XmlFileSettings(args[0]);

			// This value goes under a null section, and GetDateTime below reads it back with the
			// same null section.
			settings.Put(null, "started", DateTime.UtcNow);
			settings.Put("window", "width", 1024);
			settings.Put("window", "maximised", true);
			// The array holds a null element. string.Join prints a null element as empty text, so
			// a preserved null shows as "a.txt,,b.txt".
			settings.Put("recent", "files", new[] { "a.txt", null, "b.txt" });
			// No getter reads the byte array back here.
			settings.Put("recent", "thumb", new byte[] { 0x89, 0x50 });

			Console.WriteLine($"width={settings.GetInt("window", "width", 0)} maximised={settings.GetBool("window", "maximised", false)} " +
				$"files={string.Join(",", settings.GetStrings("recent", "files", new string[0]))} started={settings.GetDateTime(null, "started")}");
			Console.WriteLine(settings.Export());
			return 0;
		}
	}
}
