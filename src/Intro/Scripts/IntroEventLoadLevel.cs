using UnityEngine;

public class IntroEventLoadLevel : IntroEvent
{
	public string SceneName;
	public GameMode Mode;

	public override void Begin(string command, string parameter)
	{
		base.Begin(command, parameter);
	}

	public override void End()
	{
		base.End();
		// The scene load and mode change happen when the event expires, not in Begin.
		Application.LoadLevel(SceneName);
		Game.SetMode(Mode);
	}
}
