/*
 * Plays a scripted intro. Start splits the Script asset into trimmed lines, and Update runs those
 * lines in order. A line in square brackets names a command, with an optional parameter after a
 * colon; any other line becomes a Text event. Each command is looked up in Commands, and its
 * IntroEvent prefab is cloned under this object and started with Begin. Only text lines reset
 * ClipTime, so bracketed commands run back to back in one frame until the next text line. An event
 * can set Paused to hold the script.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class IntroCommand
{
	public string Command;
	public IntroEvent Event;
}

public class IntroAnimationPlayer : MonoBehaviour
{
	public List<IntroCommand> Commands;
	public List<Transform> Parts;
	public TextAsset Script;

	public Rect TextRect;
	public float ClipSpeed = 3.0f;

	public bool Paused;

	public float ClipTime;

	private int m_currentCommand = 0;

	private string[] m_commands;

	private void Start()
	{
		m_commands = Script.text.Split('\n');

		m_commands = Array.ConvertAll(m_commands, (s) => s.Trim());

		m_currentCommand = 0;
		ClipTime = 0.0f;
		
		RenderSettings.fog = false;
		RenderSettings.ambientLight = Color.white;
	}

	private bool HasCommands
	{
		get
		{
			// True while unread script lines remain; it becomes false once every line has been
			// consumed.
			return m_currentCommand < m_commands.Length;
		}
	}

	private void Update()
	{
		if (Paused)
			return;

		ClipTime -= Time.deltaTime;

		// Paused is checked again because an event's Begin, such as a dialog, can pause the player
		// partway through this loop.
		while (!Paused && HasCommands && ClipTime <= 0)
		{
			var cmd = m_commands[m_currentCommand];

			++m_currentCommand;

			if (cmd.StartsWith("["))
			{
				Debug.Log("Command " + cmd);

				// Drops the first and last characters, so "[Fade:x]" becomes "Fade:x" before the
				// split at the first colon.
				cmd = cmd.Substring(1, cmd.Length - 2);
				int ind = cmd.IndexOf(':');

				string command = cmd;
				string parameter = string.Empty;
				if (ind != -1)
				{
					command = cmd.Substring(0, ind);
					parameter = cmd.Substring(ind + 1);
				}

				ExecuteCommand(command, parameter);
			}
			else
			{
				IntroEvent ev = ExecuteCommand("Text", cmd);

				// The text event's Length sets how long the script waits: a Length of 4 means the
				// next line runs about 4 seconds later.
				ClipTime = ev.Length;
			}
		}
	}

	private void OnGUI()
	{
		if (Paused)
		{
			return;
		}
		
		GameUI.Setup();

		// A click skips ahead: ClipTime and every child event's Length are zeroed, so non-static
		// events end on their next Update and the script moves on.
		if (GameUI.GetMouseButtonUp(0))
		{
			ClipTime = 0.0f;
			IntroEvent[] events = GetComponentsInChildren<IntroEvent>();
			foreach (var e in events)
			{
				e.Length = 0.0f;
			}
		}
	}

	private IntroEvent ExecuteCommand(string command, string parameter)
	{
		var cmd = Commands.Find(
			(c) =>
			c.Command == command
		);
		if (cmd != null)
		{
			// The clone must be parented before Begin, because Begin finds the player through
			// transform.parent.
			var ev = UnityEngine.Object.Instantiate(cmd.Event) as IntroEvent;
			ev.transform.parent = transform;
			ev.Begin(command, parameter);
			return ev;
		}
		return null;
	}
}
