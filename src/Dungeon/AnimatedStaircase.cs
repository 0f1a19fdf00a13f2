/*
 * Extends a staircase so its locked state drives an animation and a box collider. Start snaps the
 * animation to the resting clip for the current lock state with no fade. SetState plays the
 * opening or closing clip and shifts the collider center only when the lock state actually
 * changes, then hands the new state to the base class.
 */
using UnityEngine;

public class AnimatedStaircase : Staircase
{
    public Vector3 ColliderOffsetLocked;
    public Vector3 ColliderOffsetUnlocked;

    private Animation m_animation;

    public string AnimationOpen = "Opening";
    public string AnimationOpened = "Open";
    public string AnimationClose = "Closing";
    public string AnimationClosed = "Closed";

    protected void Start()
    {
        base.Start();
        SetAnimation();
        SetState(Locked);
    }

    private void SetAnimation()
    {
        m_animation = GetComponentInChildren<Animation>();
        if (Locked)
        {
            m_animation.CrossFade(AnimationClosed, 0f);
        }
        else
        {
            m_animation.CrossFade(AnimationOpened, 0f);
        }
    }

    private void Open()
    {
        m_animation.CrossFade(AnimationOpen, 0f);
        BoxCollider boxcollider = collider as BoxCollider;
        boxcollider.center = ColliderOffsetUnlocked;
    }

    private void Close()
    {
        m_animation.CrossFade(AnimationClose, 0f);
        BoxCollider boxcollider = collider as BoxCollider;
        boxcollider.center = ColliderOffsetLocked;
    }

    /// <summary>
    /// Calling this with the current state, as Start does, skips the clip and collider change and
    /// only forwards to the base.
    /// </summary>
    protected override void SetState(bool locked)
    {
        if (Locked != locked)
        {
            if (locked)
            {
                Close();
            }
            else
            {
                Open();
            }
        }
        
        base.SetState(locked);
    }
}
