using UnityEngine;

public class IntroEventLoadWorld : IntroEvent
{
	public override void End()
	{
		base.End();

		// Loads "Game" only once world settings exist. Otherwise the intro simply ends here.
		if (FlowController.Instance.WorldSettings != null)
		{
			Application.LoadLevel("Game");
		}
	}
}
