/*
 * Two intro events. IntroEventWait pauses the player and keeps extending itself while any other
 * non-static event that is not a wait event sits among the player's child transforms, then
 * unpauses on End. IntroEventWizardImage appends the current Game.Wizard value to its parameter
 * before the base image event handles it.
 */
using UnityEngine;

public class IntroEventWait : IntroEvent
{
    public IntroEventWait()
    {
    }

    public override void Begin(string command, string parameter)
    {
        base.Begin(command, parameter);
        Player.Paused = true;
    }

    public override void Update()
    {
        // Counts the other events still running on the player; static events and other wait events
        // are left out so that waits never hold each other open.
        int activeEventCount = 0;
        foreach (Transform childTransform in Player.transform)
        {
            IntroEvent evt = childTransform.GetComponent<IntroEvent>();
            if (null != evt && !evt.Static && !(evt is IntroEventWait))
                ++activeEventCount;
        }

        // While others are active, Length and StartTime are reset every frame, so the one-second
        // window restarts; once none remain, Length drops to zero for base.Update.
        if (activeEventCount > 0)
        {
            Length = 1.0f;
            StartTime = Time.time;
        }
        else
            Length = 0.0f;

        base.Update();
    }
    
    public override void End()
    {
        base.End();
        Player.Paused = false;
    }
}

// IntroEventWizardImage ===============================================================================================

public class IntroEventWizardImage : IntroEventImage
{
    public IntroEventWizardImage()
    {
    }

    public override void Begin(string command, string parameter)
    {
        base.Begin(command, parameter + Game.Wizard.ToString());
    }
}
