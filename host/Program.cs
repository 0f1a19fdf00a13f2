// The start: plays the Unity player's part. Builds the first scene, then runs frames and feeds input from commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Player.Start(Path.Combine(Directory.GetCurrentDirectory(), "data"));
		string line;
		while (!Application.QuitRequested && (line = input.ReadLine()) != null)
		{
			int comment = line.IndexOf('#');
			line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
			if (line.Length == 0) continue;
			if (line == "quit") break;
			string error = Player.Command(line, Console.Out);
			if (error != null) Console.WriteLine(error);
		}
		return 0;
	}
}

/// The Unity player's part: the data folder and screen size, one builder per scene, and the command loop.
public static class Player
{
	public static void Start(string dataFolder)
	{
		Application.persistentDataPath = dataFolder;
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Game_Data");
		Screen.SetResolution(320, 240, false);
		Scenes.Register();
		PlayerLoop.LoadScene("MainMenu");
		PlayerLoop.RunFrame();
	}

	/// Runs one command; returns an error message, or null.
	public static string Command(string line, TextWriter output)
	{
		string[] words = line.Split(new[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0])
		{
		case "frames":
			int n = int.Parse(rest, CultureInfo.InvariantCulture);
			for (int i = 0; i < n && !Application.QuitRequested; i++) PlayerLoop.RunFrame();
			return null;
		case "click":
			string[] xy = rest.Split(' ');
			if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
				return Click(x, y);
			var target = GUIFrame.LastFrame.LastOrDefault(e => OnScreen(e) && (AtlasEntry(e) ?? e.Text) == rest);
			if (target != null) return Click(target.Rect.center.x, target.Rect.center.y);
			var sprite = Visible().Where(r => r.gameObject.name == rest).OrderBy(r => FromView(r.transform.position)).FirstOrDefault();
			if (sprite == null) return "Nothing drawn with the text '" + rest + "'";
			ClickObject(sprite.transform);
			return null;
		case "key":
			GUIFrame.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
			PlayerLoop.RunFrame();
			return null;
		case "type":
			GUIFrame.Type(rest);
			PlayerLoop.RunFrame();
			return null;
		case "screen":
			Screenshot(output);
			return null;
		default:
			return "Unknown command: " + words[0];
		}
	}

	static string Click(float x, float y)
	{
		GUIFrame.SetMouse(x, y);
		PlayerLoop.RunFrame();
		GUIFrame.Click(x, y);
		PlayerLoop.RunFrame();
		return null;
	}

	/// A click on an object of the 3D scene: its collider's object gets Unity's mouse messages, then a frame runs.
	static void ClickObject(Transform t)
	{
		while (t.GetComponent<Collider>() == null && t.parent != null) t = t.parent;
		foreach (string message in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" })
			t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		PlayerLoop.RunFrame();
	}

	static bool OnScreen(GUIElementRecord e)
	{
		return e.Rect.xMax > 0 && e.Rect.yMax > 0 && e.Rect.x < Screen.width && e.Rect.y < Screen.height;
	}

	/// The atlas picture that a texture draw shows, as "texture:entry", when a loaded atlas has it.
	static string AtlasEntry(GUIElementRecord e)
	{
		if (e.Kind != "Texture" || e.TexCoords.width == 0) return null;
		var entry = Resources.LoadAll<TextureAtlas>("Atlases").Where(a => a.Texture != null && a.Texture.name == e.Text)
			.SelectMany(a => a.Entries).FirstOrDefault(x => x.UvRect == e.TexCoords);
		return entry == null ? null : e.Text + ":" + entry.Name;
	}

	/// Where a point stands from the main camera's view, as a player sees what is in front: its distance off the view's centre line (to a hundredth), then its depth.
	static (double, float) FromView(Vector3 p)
	{
		Camera cam = Camera.main;
		if (cam == null) return (0, 0);
		Vector3 offset = p - cam.transform.position, forward = cam.transform.forward;
		float depth = Vector3.Dot(offset, forward);
		return (Math.Round((offset - forward * depth).magnitude, 2), depth);
	}

	static Renderer[] Visible()
	{
		Camera cam = Camera.main;
		return UnityEngine.Object.FindObjectsOfType<Renderer>().Where(r => r.enabled && (cam == null || Vector3.Dot(r.transform.position - cam.transform.position, cam.transform.forward) > 0)).ToArray();
	}

	/// What the last frame drew, then the visible objects: active, with an enabled Renderer, in front of the main camera.
	public static void Screenshot(TextWriter output)
	{
		foreach (var e in GUIFrame.LastFrame.Where(OnScreen))
			output.WriteLine("{0} ({1:0},{2:0},{3:0},{4:0}) {5}", e.Kind, e.Rect.x, e.Rect.y, e.Rect.width, e.Rect.height, AtlasEntry(e) ?? e.Text);
		foreach (var r in Visible())
			output.WriteLine("Sprite {0}", r.gameObject.name);
	}
}
