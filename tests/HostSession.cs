/*
 * Runs the game from a fresh start so the end-to-end tests can drive it as a user would. Start
 * resets PlayerLoop, makes a new temp folder the process's current directory and starts Player
 * with a data folder inside it. Do and Screen then go through Player.Command. The current
 * directory is shared by the whole process, so test parallelization is turned off for the
 * assembly.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests in the Host collection share Player and PlayerLoop state, so they run one at a time.
/// </summary>
[CollectionDefinition("Host")]
public class HostCollection {}

/// A run of the program from its start, in fresh folders, driven by the host's commands.
public static class HostSession
{
	/// <summary>
	/// StartTests steps through this list: the first three commands reach Choose Game Slot, the
	/// next two reach World Generation, the sixth reaches the Intro scene, and the rest reach the
	/// world map on Day 1.
	/// </summary>
	public static readonly string[] NewGame =
	{
		"frames 2", "click 160 110", "frames 2", "click Empty Slot", "frames 2", "click 279 199", "frames 300",
		"click 160 174", "frames 3",
		"click 137 52", "click 259 213", "frames 3", "click 137 52", "click 259 213", "frames 3",
		"click 137 52", "click 259 213", "frames 3", "click 137 52", "click 259 213", "frames 5",
		"click 160 174", "frames 3",
	};

	public static void Start()
	{
		PlayerLoop.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder);
		Player.Start(Path.Combine(folder, "data"));
	}

	public static void Do(params string[] commands)
	{
		foreach (string command in commands)
			Assert.Null(Player.Command(command, TextWriter.Null));
	}

	public static string Screen()
	{
		var text = new StringWriter();
		Player.Command("screen", text);
		return text.ToString();
	}
}
