/*
 * Checks the main menu's update offer against a patch server run from the PatchServer folder next
 * to the tests. The test picks a free port, starts serve.sh on it and points the game at it
 * through GAME_PATCH_URL. It then checks the offer and compares the downloaded patch byte for byte
 * with the served file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[Collection("Host")]
public class UpdaterTests
{
	/// <summary>
	/// CallerFilePath fills in this source file's path at compile time, so the server folder is
	/// found relative to the tests and not to the working directory.
	/// </summary>
	static string Here([CallerFilePath] string path = null) { return path; }

	[Fact]
	public void TheMainMenuOffersTheNewerVersionOfTheStandInServerAndDownloadsItsPatch()
	{
		// Binding to port 0 lets the system choose a free port. Stopping the listener right away
		// hands that port to the server.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		string served = Path.Combine(Path.GetDirectoryName(Here()), "..", "stubs", "PatchServer");
		var start = new ProcessStartInfo("sh", new[] { Path.Combine(served, "serve.sh"), port.ToString() }) { RedirectStandardOutput = true };
		// Unbuffered Python output lets the server's first line arrive at once, so ReadLine does
		// not wait on a buffer.
		start.Environment["PYTHONUNBUFFERED"] = "1";
		using var server = Process.Start(start);
		try
		{
			server.StandardOutput.ReadLine(); // "Serving HTTP on 127.0.0.1 ...": it listens
			Environment.SetEnvironmentVariable("GAME_PATCH_URL", "http://127.0.0.1:" + port + "/");
			HostSession.Start();
			HostSession.Do("frames 2");
			string offer = HostSession.Screen();
			Assert.Contains("Update Avaialable", offer);
			Assert.Contains("Current Version 1.0\nNew Version     1.1", offer);
			HostSession.Do("click icons:ok", "frames 3");
			Assert.Contains("Download Complete", HostSession.Screen());
			// The patch is saved in the current directory, which is the session's temp folder.
			Assert.Equal(File.ReadAllBytes(Path.Combine(served, "patch_1.1.tar.gz")), File.ReadAllBytes("patch_1.1.tar.gz"));
		}
		finally
		{
			// The variable is cleared and the server killed even when an assertion fails, so later
			// tests in the process do not see them.
			Environment.SetEnvironmentVariable("GAME_PATCH_URL", null);
			server.Kill();
		}
	}
}
