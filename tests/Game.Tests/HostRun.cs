using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the start (host/) in its own process on typed commands and returns what it printed. The
/// save is kept in a file of the test's own; lines given are written to it first.
/// </summary>
public static class HostRun
{
	public static string NewSave(params string[] lines)
	{
		string path = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid() + ".txt");
		List<string> save = new List<string> { "saveGameVersion\t1" };
		save.AddRange(lines);
		File.WriteAllLines(path, save);
		return path;
	}

	public static string Run(string save, params string[] commands)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + save + "\"");
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		using (Process process = Process.Start(start))
		{
			process.StandardInput.Write(string.Join("\n", commands) + "\n");
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}

	/// <summary>
	/// Commands from the start to character select on a save whose tutorial was seen.
	/// </summary>
	public static readonly string[] ToCharacterSelect = { "wait 8", "tap", "wait 5" };
}
