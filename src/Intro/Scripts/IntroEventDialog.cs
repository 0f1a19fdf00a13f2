/*
 * Pauses the intro player and shows Dialog; the script resumes only when the dialog's OnDone
 * callback fires.
 */
using UnityEngine;

public class IntroEventDialog : IntroEvent
{
	public UIDialog Dialog;

	public override void Begin(string command, string parameter)
	{
		base.Begin(command, parameter);

		Player.Paused = true;

		UIDialog ui = UIManager.ShowDialog(Dialog);

		ui.OnDone = delegate ()
		{
			Player.Paused = false;
		};
	}
}
