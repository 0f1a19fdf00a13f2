/*
 * Keeps one pending player action, set by the Act methods or taken from a scripted list, and
 * carries it out through the attached BlockMoveController. Each Act call replaces m_nextAction.
 * Update reports a pending action to TurnManager only while the game is unpaused and in Adventure
 * mode, and drops it in any other mode. UpdatePlayerTurn runs the pending action and clears it.
 * When a scripted list is set, it then loads that list's first entry as the next action and
 * reports it as well.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One queued action, of which only the fields matching its action kind are read.
/// </summary>
public class UserAction
{
    public UserActions action;

    // Move Params.
    public GridDirection position;
    // Turn Params.
    public int rotation;
}

[RequireComponent(typeof(BlockMoveController))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// The latest requested action. A newer Act call overwrites one that has not run yet.
    /// </summary>
    UserAction m_nextAction = null;
    BlockMoveController m_mover;

    // Auto turns.
    List<UserAction> m_autoActions = null;

    public void SetActions(List<UserAction> autoActions)
    {
        m_autoActions = autoActions;
    }

    /// <summary>
    /// True while scripted actions remain, because the list is set to null once it is emptied.
    /// </summary>
    public bool IsAutomated { get { return m_autoActions != null; } }

    void Start()
    {
        m_mover = GetComponent<BlockMoveController>();
    }

    public void ActIdle()
    {
        m_nextAction = new UserAction { action = UserActions.Idle };
    }

	public void ActMove(GridDirection dir)
    {
        m_nextAction = new UserAction { position = dir };
    }

    public void ActTurn(int rot)
    {
        m_nextAction = new UserAction { action = UserActions.Turn, rotation = rot };
    }

    void Update()
    {
        if (TurnManager.Instance.Paused)
            return;

        if (TurnManager.Instance.Mode != TurnManager.TurnModes.Adventure)
        {
            // Ignore user input.
            m_nextAction = null;
            return;
        }

        if (m_nextAction != null) // Doing nothing is an action.
            TurnManager.Instance.UserActed();
    }

    /// <summary>
    /// The pending action is cleared after the switch, so the scripted branch below runs whenever a
    /// list is set.
    /// </summary>
    void UpdatePlayerTurn()
    {
        if (m_nextAction != null)
        {
            // AUTO Move/Turn
            switch (m_nextAction.action)
            {
                case UserActions.Idle:
                    // Auto-Idle somtimes activates items/chests.
                    if (IsAutomated)
                    {
                        PlayerHud hud = GetComponent<PlayerHud>();
                        if (hud)
                            hud.ActivateObjects();
                    }

                    break;
                case UserActions.Move:
                    m_mover.MoveTo(m_nextAction.position);
                    break;
                case UserActions.Turn:
                    m_mover.Turn(m_nextAction.rotation);
                    break;

            }
            m_nextAction = null;
        }

        // No override: Auto-Move.
        if (m_nextAction == null && m_autoActions != null)
        {
            // Actions are taken in list order: with [Move, Turn], this call loads Move and the
            // next loads Turn, after which the list becomes null.
            m_nextAction = m_autoActions[0];
            var add = m_nextAction;
            if (add.action == UserActions.Move)
                Debug.Log("> Move " + add.position);
            else if (add.action == UserActions.Turn)
                Debug.Log("> Turn " + add.rotation);
            else if (add.action == UserActions.Idle)
                Debug.LogWarning("WAIT!!!");
               
            m_autoActions.RemoveAt(0);
            if (m_autoActions.Count == 0)
                m_autoActions = null;

            TurnManager.Instance.UserActed();
        }
    }
}
