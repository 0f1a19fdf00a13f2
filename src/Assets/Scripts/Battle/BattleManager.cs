/*
 * Runs a turn-based battle between a player party object and an enemy party object as a state
 * machine that advances one step per frame from Update. BeginBattle works out a flanking delay
 * from the two parties' facing directions, fades items on their grid cells, and gives each living
 * creature a command event in a time-ordered queue. UpdateBattlePhase takes the earliest event and
 * gets a skill and targets for it from the user (through OnGUI buttons, skill or item menus and
 * HUD target callbacks), from auto-battle, or from a monster behaviour, then queues a skill event.
 * Executed events register action objects through AddAction, and the machine waits for them to
 * finish before removing the dead, moving rear-row monsters forward and checking whether one side
 * has won. Between frames, UpdateMonsterInfo raycasts under the mouse to show monster details that
 * depend on how many of that monster have been killed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BattleManager : MonoBehaviour 
{
	/// <summary>
	/// Each value is one state of UpdateBattlePhase. A waiting state returns without changing
	/// Phase, so its case is checked again on the next frame.
	/// </summary>
	public enum BattlePhases 
	{
		WaitToStart = 0,
		NextEvent,
		UpdateTurn,
		ChooseAction,
		WaitForUserAction,
		ChooseItem,
		WaitForUserItem,
		ChooseTarget,
		WaitForUserTarget,
		EnqueueAction,
		ExecuteEvent,
		WaitForCompletion,
		WaitForTimer,
		EndAction,
		EndTurn,
	}
	 
	/// <summary>
	/// Original shader and color of one material, saved by FadeOut so FadeIn can put them back.
	/// Entries are stored in renderer-then-material order.
	/// </summary>
	private class MaterialBackup
	{
		public Shader shader;
		public Color color;
	}
	
	public bool DisplayStats = true;
	public int GUIDepth;
	public BattleItemUI BattleItemMenu;
	public BattleSkillUI BattleSkillMenu;
    public ButtonInfo[] ActionButtons;

	public bool BossBattle;
	
	public bool EnableLogging;
	public bool ShowQueue;
	public Weapon DefaultWeapon;
    public List<GameObject> PlayerObjects;
    public List<GameObject> EnemyObjects;
    public List<Creature> Monsters;
    public List<Creature> Players;
    public static BattleManager Instance;

    public float AttackDefenseExp = 25f;
    public float AttackDamageExp = 0.5f;
    public float AttackDamageScale = 2f;
    public float DamageVariation = 0.25f;
    public float AttackDamageBase = 1f;

    /// <summary>
    /// A creature whose Skills list contains this skill attacks automatically in ChooseAction, even
    /// when it is user-controlled.
    /// </summary>
    public Skill BezerkSkill;

    public Skill StunStatusSkill;

    public Vector2 AutoAttackButtonPos;
    public ButtonInfo AutoAttackButton;

	/// <summary>
	/// Layer index looked up in Awake and turned into the raycast mask in UpdateMonsterInfo.
	/// </summary>
	private int m_monsterInfoLayer;
	private BattlePhases m_currentPhase;
	/// <summary>
	/// Current battle time. It jumps to each dequeued event's Time, and AddEvent schedules new
	/// events relative to it.
	/// </summary>
	private int m_battleTime;
	/// <summary>
	/// Events keyed by absolute battle time. Flank delays and DelayCommand push an event later by
	/// raising its key, and skill events are queued one unit before the current time so that they
	/// come out next.
	/// </summary>
	private PriorityQueue<BattleEvent> m_eventQueue;
	private BattleEvent m_currentEvent;
	/// <summary>
	/// Action objects registered through AddAction while an event executes. WaitForCompletion
	/// destroys each one once its BattleAction reports done and holds the phase until the list is
	/// empty.
	/// </summary>
	private List<GameObject> m_actions;
	/// <summary>
	/// Set by the OnGUI buttons and menu callbacks, and consumed and reset in WaitForUserAction.
	/// </summary>
	private bool m_userActionSelected;
	/// <summary>
	/// Set by PlayerTargetHandler and checked in WaitForUserTarget.
	/// </summary>
	private bool m_userTargetSelected;
	/// <summary>
	/// Seconds left in the WaitForTimer phase. It is reduced by the frame time.
	/// </summary>
	private float m_waitTimer;
	
	private ActionSelectMode m_curSelectionMode;
	private enum ActionSelectMode 
	{
		None = 0,
		Skills,
		Items,
	}
	/// <summary>
	/// Skill or item menu opened from OnGUI. Any assignment to SelectionMode destroys it.
	/// </summary>
	private GameObject m_activeMenu;
	private Skill m_selectedSkill;
	private List<Creature> m_selectedTargets;
	/// <summary>
	/// Monster under the mouse during this frame. Update clears it and UpdateMonsterInfo sets it
	/// again, and OnGUI reads it to draw status icons.
	/// </summary>
	private MonsterController m_selectedMonster;

    /// <summary>
    /// Toggled by the auto-battle button in OnGUI and reset to false by BeginBattle. While it is
    /// on, user-controlled creatures use their AttackSkill without asking.
    /// </summary>
    public bool IsAutoBattle;

    public int Stage;

    /// <summary>
    /// Every assignment destroys the open menu first, even when the new value equals the old one.
    /// Setting None therefore closes the menu, and setting Skills or Items clears the previous menu
    /// before OnGUI instantiates the new one.
    /// </summary>
    private ActionSelectMode SelectionMode
    {
        get { return m_curSelectionMode; }
        set
        {
            if (null != m_activeMenu)
            {
                DestroyObject(m_activeMenu);
                m_activeMenu = null;
            }
            m_curSelectionMode = value;
        }
    }

    private void Awake()
	{
		// Single shared instance; the last BattleManager to wake replaces any earlier one.
		Instance = this;

		m_monsterInfoLayer = LayerMask.NameToLayer("MonsterInfo");
	}

	private void Update()
	{
		// The battle step runs first. The hover target is then rebuilt from scratch, so a monster
		// that stops being under the mouse drops out this frame.
		UpdateBattlePhase();

        m_selectedMonster = null;
        // Monsters is null once EndBattle has run, and then no hover information is built.
        if (Monsters != null)
        {
            UpdateMonsterInfo();
        }
	}

	public BattlePhases Phase 
	{
		get { return m_currentPhase; }
		private set { m_currentPhase = value; }
	}

	/// <summary>
	/// Owner of the event being processed. It is null between events, because WaitForCompletion
	/// clears m_currentEvent.
	/// </summary>
	public Creature CurrentCreature
	{
		get
        {
            if (m_currentEvent != null) {
                return m_currentEvent.Owner;
            }
            return null;
        }
	}

    /// <summary>
    /// Resets all battle state and sets up both sides. The party that did not attack is the
    /// defender; it is rotated to face the attacker, and a delay based on relative facing is added
    /// to the first command of each of its creatures. The battle starts in WaitToStart, which waits
    /// for all movement to stop.
    /// </summary>
    public void BeginBattle(TurnManager turnManager, GameObject player, GameObject enemy, GameObject attacker)
	{
        IsAutoBattle = false;
        Stage = 0;
		Players = new List<Creature>();
        Monsters = new List<Creature>();
		Phase = BattlePhases.WaitToStart;
		m_currentEvent = null;
		m_battleTime = 0;
		m_eventQueue = new PriorityQueue<BattleEvent>();
		m_actions = new List<GameObject>();

        // Check for flanking, this will delay the action of the party that is flanked.
        GameObject defender = player == attacker ? enemy : player;

        // Items on both parties' cells are faded so they do not hide the fight. FadeInItems
        // restores them when the battle ends.
        FadeOutItems(attacker.GetComponent<GridTransform>().Position);
        FadeOutItems(defender.GetComponent<GridTransform>().Position);


        GridDirection attackerDir = attacker.GetComponent<GridTransform>().Direction;
        GridDirection defenderDir = defender.GetComponent<GridTransform>().Direction;

        int flankDist = 0;
        // The same direction means the attacker struck from behind (distance 2). Directions one or
        // three steps apart in the four-value cycle mean a side hit (distance 1). Opposite
        // directions (difference 2) mean a head-on meeting with no delay.
        if (defenderDir == attackerDir)
        {
            flankDist = 2;
        }
        else
        {
            int ad = (int)defenderDir;
            int aa = (int)attackerDir;
            int diff = Mathf.Max(ad, aa) - Mathf.Min(ad, aa);
            if (diff == 1 || diff == 3)
            {
                flankDist = 1;
            }
        }

        // The delay is the square of the flank distance times a base of 50, or 35 when the player
        // attacked. Example: an enemy hitting the party from behind gives 2*2*50 = 200, and a
        // player side attack on monsters gives 1*1*35 = 35.
        int flankDelay = 50;
        if (attacker == player)
            flankDelay = 35;
        int flankDelaySq = flankDist * flankDist * flankDelay;

        // defenderDelay is nonzero only when the enemy attacked, and it is applied to the player
        // party. attackerDelay is nonzero only when the player attacked, and it is applied to the
        // enemy party. In both cases the side that was attacked waits.
        int defenderDelay = attacker == enemy ? flankDelaySq : 0;
        int attackerDelay = attacker == player ? flankDelaySq : 0;

        if (flankDelaySq > 0)
        {
            Debug.Log(string.Format("Flanking: Attacker {0}, Defender {1} : {2} is delayed {3}",
                attackerDir, defenderDir, defender, flankDelaySq));
        }

        // Flank distance 1 is reported as flanked and distance 2 as ambushed. Each tutorial state
        // makes the extra explanatory line appear only the first time that case happens.
        if (defenderDelay > 0)
        {
            if (flankDist == 1)
            {
                MessageLog.AddMessage("Flanked!");
                if (!TutorialManager.Instance.CheckState("WasFlanked"))
                {
                    MessageLog.AddMessage("Party action delayed!", Color.yellow);
                    TutorialManager.SetState("WasFlanked", true);
                }
            }
            else
            {
                MessageLog.AddMessage("Ambushed!");
                if (!TutorialManager.Instance.CheckState("WasAmbushed"))
                {
                    MessageLog.AddMessage("Monsters get a free action!", Color.yellow);
                    TutorialManager.SetState("WasAmbushed", true);
                }
            }
        }
        else if (attackerDelay > 0)
        {
            if (flankDist == 1)
            {
                MessageLog.AddMessage("Enemy Flanked!");
                if (!TutorialManager.Instance.CheckState("Flanked"))
                {
                    MessageLog.AddMessage("Monster action delayed!", Color.yellow);
                    TutorialManager.SetState("Flanked", true);
                }
            }
            else
            {
                MessageLog.AddMessage("Surprise Attack!");
                if (!TutorialManager.Instance.CheckState("Ambush"))
                {
                    MessageLog.AddMessage("Party gets a free action!", Color.yellow);
                    TutorialManager.SetState("Ambush", true);
                }
            }
        }

        // Both parties stop moving so that WaitToStart, which waits until no BlockMoveController
        // is moving, can begin the battle.
        player.GetComponent<BlockMoveController>().StopMoving();
		enemy.GetComponent<BlockMoveController>().StopMoving();

        PlayerController controller = player.GetComponent<PlayerController>();
        if (null != controller)
        {
            controller.SetActions(null);
        }

        // Rotate the party being attacked so that they are facing the attacker.
        GridDirection newdir = (GridDirection)(((int)attackerDir + 2) % 4);
        defender.GetComponent<BlockMoveController>().ForceDirection(newdir);

        // Reset here because AddPlayerToBattle sets it to true when it finds a boss among the
        // members.
        BossBattle = false;
        PlayerObjects = new List<GameObject>();
        EnemyObjects = new List<GameObject>();

        AddPlayerToBattle(player, true, defenderDelay);
        AddPlayerToBattle(enemy, false, attackerDelay);
	}

    /// <summary>
    /// Records the party object on the correct side and adds each living member of its Party as a
    /// combatant with the given first-turn delay. Only user-controlled members are given battle
    /// positions here; monsters keep the positions they already have.
    /// </summary>
    public void AddPlayerToBattle(GameObject player, bool userControlled, int flankDelay)
    {
        if (userControlled)
        {
            PlayerObjects.Add(player);
        }
        else
        {
            EnemyObjects.Add(player);
        }

        // Add left and right player to the battle queue
        Party party = player.GetComponent<PartyComponent>().Party;
        foreach (Creature c in party.LivingMembers)
        {
            if (userControlled)
            {
                // The position comes from the index in the full Members list, dead members
                // included. Example: index 0 is Left, 1 is Right and 2 is Left again. Every party
                // member starts in the front row.
                int i = party.Members.IndexOf(c);
                c.BattlePosition = (i % 2 == 0) ? BattlePosition.Left : BattlePosition.Right;
                c.BattleRow = BattleRow.Front;
            }
            if (c.Object != null && c.Object.GetComponent<BossController>() != null)
            {
                BossBattle = true;
            }

            AddCreatureToBattle(c, userControlled, flankDelay);
        }
    }

    /// <summary>
    /// Puts a creature on its side's list and queues its first command at its attack time plus the
    /// delay, measured from the current battle time. Players are added only once, but monsters are
    /// added on every call.
    /// </summary>
    public void AddCreatureToBattle(Creature c, bool userControlled, int delay)
    {
        // Create empty command queue.
        if (userControlled)
        {
            if (!Players.Contains(c))
            {
                Players.Add(c);
            }
        }
        else
        {
            Monsters.Add(c);
            // Monster mesh colliders are enabled so that the hover raycast in UpdateMonsterInfo
            // can hit them. EndAction destroys them when the monster dies.
            var col = c.Object.GetComponentsInChildren<MeshCollider>();
            foreach (var colcol in col)
            {
                colcol.enabled = true;
            }
        }

        c.Active = false;

        AddEvent(new BattleEventCommand(c, userControlled), c.GetAttackTime() + delay);
    }

	/// <summary>
	/// Restores faded items, deactivates every combatant and clears its effects, reports the result
	/// to TurnManager, and then nulls the four lists. After that, Update no longer builds monster
	/// hover information.
	/// </summary>
	private void EndBattle(bool playerWins)
	{
        FadeInItems();

		foreach (Creature c in Players)
		{
			c.Active = false;
			c.Effects.Clear();
		}
		foreach (Creature c in Monsters)
		{
			c.Active = false;
			c.Effects.Clear();
		}

		TurnManager.Instance.BattleOver(playerWins);
		PlayerObjects = null;
		EnemyObjects = null;
		Players = null;
		Monsters = null;
		MessageLog.ClearStatus();
	}

	/// <summary>
	/// Converts a time relative to the current battle time into an absolute queue key. Example: at
	/// battle time 120, a relative time of 40 gives 160, and a relative time of -1 gives 119.
	/// </summary>
	public void AddEvent(BattleEvent e, int relativeTime)
	{
		e.Time = m_battleTime + relativeTime;
		m_eventQueue.Enqueue(e, e.Time);
	}

	/// <summary>
	/// Advances the battle by at most one phase per call, though a phase may set the next one and
	/// log it within the same call. The normal cycle is UpdateTurn, NextEvent, then either
	/// ChooseAction, target selection and EnqueueAction for a command, or ExecuteEvent,
	/// WaitForCompletion and EndAction for a skill event. Both paths finish in EndTurn, which loops
	/// back to UpdateTurn.
	/// </summary>
	public void UpdateBattlePhase()
	{
        switch (Phase)
		{
    		case BattlePhases.WaitToStart:
                //  Wait for the movement to stop before starting
                foreach (GameObject b in FindObjectsOfType(typeof(GameObject)))
                {
                    BlockMoveController cc = b.GetComponent<BlockMoveController>();
                    if (null != cc && cc.IsMoving())
                    {
                        return;
                    }
                }

                Phase = BattlePhases.UpdateTurn;
                if (EnableLogging)
                {
                    Debug.Log("Battle: " + Phase);
                }
                break;
            case BattlePhases.UpdateTurn:

                // The head event is only inspected here, not removed. For a command, its owner's
                // per-turn update runs once, and the Updated flag prevents it from running again
                // for the same command.
                var qq = m_eventQueue.Peek();
                if (qq is BattleEventCommand)
                {
                    BattleEventCommand cc = (BattleEventCommand)qq;
                    if (!cc.Updated)
                    {
                        qq.Owner.UpdateTurn(this);
                        cc.Updated = true;
                        // If the owner dies during its own turn update, every queued event of a
                        // non-alive owner is dropped. The phase then goes straight to EndTurn so
                        // that the end-of-battle check runs before anything else acts.
                        if (cc.Owner.Status != CreatureStatus.Alive)
                        {
                            // Remove the Battle command from the queue, they are dead.
                            m_eventQueue.RemoveAll((cmd) => cmd.Owner.Status != CreatureStatus.Alive);
                            if (EnableLogging)
                            {
                                Debug.Log("Killed by Buff: " + cc.Owner);
                            }
                            Phase = BattlePhases.EndTurn;
                            if (EnableLogging)
                            {
                                Debug.Log("Battle: " + Phase);
                            }
                            break;
                        }
                    }
                }

                Phase = BattlePhases.NextEvent;
                if (EnableLogging)
                {
                    Debug.Log("Battle: " + Phase);
                }
                break;


			case BattlePhases.NextEvent:
				
				// Get Next Event
				m_currentEvent = m_eventQueue.Dequeue();
				if (m_currentEvent == null)
				{
					Debug.LogError("No action in queue");
				}
                if (ShowQueue)
                {
				    ShowCommandQueue();
                }
				
				// Update time
				m_battleTime = m_currentEvent.Time;
				

				// If event is a command
				if (m_currentEvent is BattleEventCommand)
				{
					// Creature is ready to act
					Phase = BattlePhases.ChooseAction;
					m_selectedSkill = null;
					m_selectedTargets = null;
					
					// The creature automatically waits for their next pass after the battle action completes.
					AddEvent(new BattleEventCommand(m_currentEvent.Owner, m_currentEvent.NeedsUserInput), m_currentEvent.Owner.GetAttackTime());
				}
				else
				{
					// Just performing a normal action.
					Phase = BattlePhases.ExecuteEvent;
				}
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase + ": " + m_currentEvent);
				}

				break;

			case BattlePhases.ExecuteEvent:

                // For a targeted event whose first non-null target is a Character, the view is
                // focused on that character's party object before the event runs.
                if (m_currentEvent is BattleEventTargeted)
                {
                    BattleEventTargeted bet = m_currentEvent as BattleEventTargeted;
                    if (bet.Targets.Count > 0)
                    {
                        Creature creature = bet.Targets.FirstOrDefault((t) => t != null);
                        if (creature != null && creature is Character) {
                            GameObject player = GetPlayer(creature);
                            TurnManager.Instance.SetFocusPlayer(player.transform);
                        }
                    }
                }
				if (m_currentEvent is BattleEventSkill)
				{
					Skill skill = ((BattleEventSkill)m_currentEvent).Skill;
					if (EnableLogging)
					{
						Debug.Log(m_currentEvent.Owner + ": " + skill);
					}
				}

				// Execution may register action objects through AddAction. WaitForCompletion then
				// holds the battle until they finish.
				m_currentEvent.Execute(this);
				Phase = BattlePhases.WaitForCompletion;
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase);
				}
				break;


			case BattlePhases.ChooseAction:

				
				// There are three paths. A user creature under auto-battle or with the berserk
				// skill attacks automatically. Otherwise a user creature waits for a menu choice.
				// A monster asks its controller for a behaviour, which supplies both skill and
				// targets and skips ChooseTarget.
				if (m_currentEvent.NeedsUserInput)
				{
                    if (IsAutoBattle || m_currentEvent.Owner.Skills.Contains(BezerkSkill))
					{
						// Automatically use the basic attack.
						m_selectedSkill = m_currentEvent.Owner.AttackSkill;
						Phase = BattlePhases.ChooseTarget;
						if (EnableLogging)
						{
							Debug.Log("Battle " + m_battleTime + ": " + Phase);
						}
                        // The automatic attack is counted in the character's Attacks tally here,
                        // because this path does not pass through WaitForUserAction, where the
                        // other tallies are kept.
                        if (m_currentEvent.Owner is Character) {
                            ((Character)m_currentEvent.Owner).Info.AdjustValue("Attacks", 1);
                        }
					}
					else
					{
                        TurnManager.Instance.SetFocusPlayer(GetPlayer(m_currentEvent.Owner).transform);

                        m_currentEvent.Owner.Active = true;
						// Player must choose action.
						Phase = BattlePhases.WaitForUserAction;
					}
				}
				else
				{
					MonsterController monster = m_currentEvent.Owner.Object.GetComponent<MonsterController>();
					MonsterBehaviour behaviour = monster.ChooseBehaviour(Monsters, Players);
					// Without a behaviour, the monster falls back to its attack skill, and
					// ChooseTarget picks a default target for it.
					if (null == behaviour)
					{
						Debug.LogError("No behaviour selected");
						m_selectedSkill = m_currentEvent.Owner.AttackSkill;
						Phase = BattlePhases.ChooseTarget;
					}
					else
					{
						// A behaviour with no skill of its own uses the owner's attack skill.
						m_selectedSkill = behaviour.Skill ?? m_currentEvent.Owner.AttackSkill;
                        m_selectedTargets = behaviour.SelectTarget(m_currentEvent.Owner, Monsters, Players);
						Phase = BattlePhases.EnqueueAction;
					}
				}
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase);
				}
				break;

			case BattlePhases.ChooseTarget:

				if (null == m_selectedSkill)
				{
					Debug.LogError("Choose target with no valid skill");
				}

				// For user creatures, the skill's targeting mode decides the targets. Exact modes
				// (Self, Enemy, Friend, All) are tested before the flag tests for Random and All.
				// A plain All therefore hits every living creature on both sides, while All
				// combined with other flags hits one whole side.
				if (m_currentEvent.NeedsUserInput)
				{
					if (m_selectedSkill.GetTargeting(m_currentEvent.Owner) == SkillTargetingMode.Self)
					{
						// Select Self
                        m_selectedTargets = new List<Creature>();
                        m_selectedTargets.Add(m_currentEvent.Owner);
                        Phase = BattlePhases.EnqueueAction;
					}
					else if (m_selectedSkill.GetTargeting(m_currentEvent.Owner) == SkillTargetingMode.Enemy)
					{
						// Select random target on enemy party
                        var target = SelectDefaultTarget(m_currentEvent.Owner);
                        m_selectedTargets = new List<Creature>();
                        m_selectedTargets.Add(target);
						Phase = BattlePhases.EnqueueAction;
					}
					else if (m_selectedSkill.GetTargeting(m_currentEvent.Owner) == SkillTargetingMode.Friend)
					{
						// We need to wait for the player to select a target
						m_userTargetSelected = false;
						Phase = BattlePhases.WaitForUserTarget;
						MessageLog.SetStatus(m_selectedSkill.Name + ": Choose Target");
						PlayerHud hud = GetPlayer(m_currentEvent.Owner).GetComponent<PlayerHud>();
						hud.Mode = PlayerHudMode.Target;
						hud.OnPlayerSelected += PlayerTargetHandler;
						hud.CanPlayerSelect += PlayerTargetSelector;
						hud.OnSelectionCancel += PlayerTargetCancel;
					}
					else if (m_selectedSkill.GetTargeting(m_currentEvent.Owner) == SkillTargetingMode.All)
					{
						// Select everyone
						m_selectedTargets = new List<Creature>(Monsters);
						m_selectedTargets.AddRange(Players);
						m_selectedTargets.RemoveAll((c) => c.Status != CreatureStatus.Alive);
						Phase = BattlePhases.EnqueueAction;
					}
					else if ((m_selectedSkill.GetTargeting(m_currentEvent.Owner) & SkillTargetingMode.Random) != 0)
					{
						bool enemies = 0 == (m_selectedSkill.GetTargeting(m_currentEvent.Owner) & SkillTargetingMode.Friend);
                        List<Creature> targets = enemies ? new List<Creature>(Monsters) : new List<Creature>(Players);
                        targets.RemoveAll((c) => c.Status != CreatureStatus.Alive);
                        m_selectedTargets = new List<Creature>();
                        m_selectedTargets.Add(RandomEx.FromArray(targets));
						Phase = BattlePhases.EnqueueAction;
					}
					else if ((m_selectedSkill.GetTargeting(m_currentEvent.Owner) & SkillTargetingMode.All) != 0)
					{
						bool enemies = 0 == (m_selectedSkill.GetTargeting(m_currentEvent.Owner) & SkillTargetingMode.Friend);
                        List<Creature> targets = enemies ? new List<Creature>(Monsters) : new List<Creature>(Players);
                        targets.RemoveAll((c) => c.Status != CreatureStatus.Alive);
                        m_selectedTargets = new List<Creature>(targets);
						Phase = BattlePhases.EnqueueAction;
					}
					else 
					{
						Debug.LogError("Unsupported targeting mode " + m_selectedSkill.GetTargeting(m_currentEvent.Owner));
					}
				}
				else
				{
                    // Non-user events that reach this phase, which happens when a monster has no
                    // behaviour, always get a single default target.
                    var target = SelectDefaultTarget(m_currentEvent.Owner); 
					m_selectedTargets = new List<Creature>();
                    m_selectedTargets.Add(target);
					Phase = BattlePhases.EnqueueAction;
				}
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase);
				}
				break;

			case BattlePhases.WaitForTimer:
				// m_waitTimer counts seconds by frame time. At or below zero, the current event
				// executes.
				m_waitTimer -= Time.deltaTime;
				if (m_waitTimer <= 0.0f)
				{
					Phase = BattlePhases.ExecuteEvent;
					if (EnableLogging)
					{
						Debug.Log("Battle " + m_battleTime + ": " + Phase);
					}
				}
				break;

			// m_selectedSkill stays null while the user is still choosing, because NextEvent
			// cleared it. The menu callbacks set it together with m_userActionSelected, and it is
			// consumed on the next Update.
			case BattlePhases.WaitForUserAction:
				
				m_currentEvent.Owner.Active = true;
				// If auto-battle is switched on while the game is waiting, the creature attacks at
				// once, and the tallies below record that attack.
				if (IsAutoBattle)
                {
                    m_currentEvent.Owner.Active = false;
                    m_selectedSkill = m_currentEvent.Owner.AttackSkill;
                    Phase = BattlePhases.ChooseTarget;
					if (EnableLogging)
					{
						Debug.Log("Battle " + m_battleTime + ": " + Phase);
					}
                }
				else if (m_userActionSelected)
				{
					SelectionMode = ActionSelectMode.None;
					m_currentEvent.Owner.Active = false;
					m_userActionSelected = false;
					// We need to wait for the user to choose an action or target
					if (null == m_selectedSkill)
					{
						Phase = BattlePhases.EndAction;
					}
					else
					{
						Phase = BattlePhases.ChooseTarget;

                        //  Update Tutorial
                        TutorialManager.SetState("BattlePlayerActed", true);
                        if (m_currentEvent.Owner.BattlePosition == BattlePosition.Left)
                        {
                            TutorialManager.SetState("BattlePlayerActedLeft", true);
                        }
                        else
                        {
                            TutorialManager.SetState("BattlePlayerActedRight", true);
                        }
                    }
					if (EnableLogging)
					{
						Debug.Log("Battle " + m_battleTime + ": " + Phase);
					}
				}
				
				// The tallies are added on the frame a skill is consumed. Category is a flag set,
				// so one skill can add to several counters. Example: a fire spell adds to
				// CombatSkills, SpellsCast and FireSkills. The class base attack counts as Attacks
				// instead of CombatSkills.
				if (null != m_selectedSkill)
				{
					Character character = m_currentEvent.Owner as Character;
					if (null != character)
					{
						if (character.Class.BaseAttack == m_selectedSkill)
						{
							character.Info.AdjustValue("Attacks", 1);
						}
						else if ((m_selectedSkill.Category & SkillCategory.Combat) != 0)
						{
							character.Info.AdjustValue("CombatSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Heal) != 0)
						{
							character.Info.AdjustValue("Healing", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Buff) != 0)
						{
							character.Info.AdjustValue("BuffsCast", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Curse) != 0)
						{
							character.Info.AdjustValue("CursesCast", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Spell) != 0)
						{
							character.Info.AdjustValue("SpellsCast", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Fire) != 0)
						{
							character.Info.AdjustValue("FireSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Earth) != 0)
						{
							character.Info.AdjustValue("EarthSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Air) != 0)
						{
							character.Info.AdjustValue("AirSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Water) != 0)
						{
							character.Info.AdjustValue("WaterSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Light) != 0)
						{
							character.Info.AdjustValue("LightSkills", 1);
						}
						if ((m_selectedSkill.Category & SkillCategory.Dark) != 0)
						{
							character.Info.AdjustValue("DarkSkills", 1);
						}
					}
				}
				break;

			case BattlePhases.WaitForUserTarget:
				
				// The HUD handlers are removed before moving on so that a later click on a party
				// member cannot add targets to a finished turn.
				if (m_userTargetSelected)
				{
					PlayerHud hud = GetPlayer(m_currentEvent.Owner).GetComponent<PlayerHud>();
					hud.Mode = PlayerHudMode.Default;
					hud.OnPlayerSelected -= PlayerTargetHandler;
					hud.CanPlayerSelect -= PlayerTargetSelector;
					hud.OnSelectionCancel -= PlayerTargetCancel;

					MessageLog.ClearStatus();
					m_userActionSelected = false;
					m_currentEvent.Owner.Active = false;
					Phase = BattlePhases.EnqueueAction;
					if (EnableLogging)
					{
						Debug.Log("Battle " + m_battleTime + ": " + Phase);
					}
				}
				break;

			case BattlePhases.EnqueueAction:

                // PreExecute runs immediately with the owner's total level. The actual effect is
                // queued one unit in the past, so the queue hands it out on the next NextEvent,
                // ahead of any command at or after the current time.
                m_selectedSkill.PreExecute(this, m_currentEvent.Owner.TotalLevel,  m_currentEvent.Owner, m_selectedTargets);
				
				// Add a event to perform the action that takes place now as prep.

                AddEvent(new BattleEventSkill(m_currentEvent.Owner, m_selectedTargets, m_selectedSkill), -1);
                // The selections are cleared so that the next creature's ChooseAction starts with
                // no leftover skill or targets.
                m_selectedTargets = null;
                m_selectedSkill = null;
				Phase = BattlePhases.EndTurn;
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase);
				}

				break;

			case BattlePhases.WaitForCompletion:

				if (m_actions.Count > 0)
				{
					// The index is stepped back after RemoveAt so that the element shifted into
					// the freed slot is not skipped. Example: with [A, B] and A done at index 0, A
					// is removed, the index becomes -1 and then 0, and B is checked next.
					for (int it = 0; it < m_actions.Count; ++it)
					{
						if (m_actions[it] == null || m_actions[it].GetComponent<BattleAction>().IsDone())
						{
							if (m_actions[it] != null)
							{
								DestroyObject(m_actions[it]);
							}
							m_actions.RemoveAt(it);
							--it;
						}
					}
				}
				else
				{
					// This branch is reached only on a frame where the list is already empty, so
					// even an event with no actions spends at least one frame here.
					m_currentEvent = null;
					Phase = BattlePhases.EndAction;
					if (EnableLogging)
					{
						Debug.Log("Battle " + m_battleTime + ": " + Phase);
					}
				}
				break;

            case BattlePhases.EndAction:
                // Queued events of dead owners are purged. Events with no owner, such as the ones
                // DeathAction queues, are kept.
                m_eventQueue.RemoveAll((cmd) => cmd.Owner != null && cmd.Owner.Status != CreatureStatus.Alive );

	    		bool dirty = false;
	    		foreach (Creature c in Monsters)
	    		{
	    			if (c.Status != CreatureStatus.Alive)
	    			{
			    		if (EnableLogging)
			    		{
			    			Debug.Log(c.Object.ToString() + " Killed");
			    		}
	    				MonsterController mc = c.Object.GetComponent<MonsterController>();
	    				// A death behaviour fires only while the controller is not yet marked
	    				// dead. This loop also revisits monsters that died on earlier turns.
	    				if (!mc.IsDead && mc.Creature.MonsterClass.Behaviour.OnDeath)
	    				{
	    					DeathAction(mc, mc.Creature.MonsterClass.Behaviour.OnDeath);
	    				}
				    	// Cleanup monster;
				    	var col = c.Object.GetComponentsInChildren<MeshCollider>();
				    	foreach (var colcol in col)
				    	{
				    		Destroy(colcol);
				    	}
	    				
			    		mc.Kill(0.5f);

			    		dirty = true;
	    			}
	    		}

                if (dirty)
                {

    	    		// Both queries are lazy. uprows is evaluated again for each rear monster, so
    	    		// one promoted earlier in the loop counts as front row for the later ones.
    	    		var downrows = Monsters.Where((c) => c.Status == CreatureStatus.Alive & c.BattleRow == BattleRow.Rear);
    	    		var uprows = Monsters.Where((c) => c.Status == CreatureStatus.Alive & c.BattleRow == BattleRow.Front);
    	    		foreach (var downrow in downrows)
    	    		{
    	    			// Find all positions
    	    			var dups = uprows.Where((c) => (c.BattlePosition & downrow.BattlePosition) != 0);
    	    			if (dups.Count() == 0)
    	    			{
    	    				downrow.BattleRow = BattleRow.Front;
    	    			}
    	    		}
                }
				
				Phase = BattlePhases.EndTurn;
				if (EnableLogging)
				{
					Debug.Log("Battle " + m_battleTime + ": " + Phase);
				}
				break;

            case BattlePhases.EndTurn:

                // The battle does not continue until every monster controller, including those of
                // dead monsters, reports done, which lets death handling finish.
                bool allDone = true;
                foreach (Creature c in Monsters)
                {
                    var done = c.Object.GetComponent<MonsterController>().IsDone();
                    if (!done && EnableLogging)
                    {
                        Debug.Log(c.Object.ToString() + " Not Done, Wait");
                    }
                    allDone = allDone && done;
                }
                if (allDone)
                {
                    if (IsBattleFinished())
                    {
                        // When the battle is finished, the players win if at least one of them is
                        // alive.
                        int t = Players.Sum((c) => c.Status == CreatureStatus.Alive ? 1 : 0);
                        if (t > 0)
                        {
                            EndBattle(true);
                        }
                        else
                        {
                            EndBattle(false);
                        }
                    }
                    Phase = BattlePhases.UpdateTurn;
                    if (EnableLogging)
                    {
                        Debug.Log("Battle " + m_battleTime + ": " + Phase);
                    }
                }
				break;
		}
	}

	/// <summary>
	/// Makes a dying monster perform its death behaviour. A marker death event and the skill event
	/// are both queued one unit before the current time. While the marker is in the queue,
	/// IsBattleFinished returns false, so the final skill can still run even if the last monster
	/// has just died. The owner passed to PreExecute and to the skill event is null.
	/// </summary>
	public void DeathAction(MonsterController mc, MonsterBehaviour behaviour)
	{
		Skill skill = behaviour.Skill ?? mc.Creature.AttackSkill;
		var targets = behaviour.SelectTarget(mc.Creature, Monsters, Players);
		AddEvent(new BattleEventDeath(null, false), -1);
		skill.PreExecute(this, mc.Creature.TotalLevel, null, targets);
		skill.SkillMessage(this, mc.Creature.TotalLevel, mc.Creature, targets);
		AddEvent(new BattleEventSkill(null, mc.Creature.TotalLevel, targets, skill), -1);
	}

	/// <summary>
	/// The battle ends only when no death event is pending and one side has no living creature.
	/// Example: the last monster dies with an OnDeath behaviour, and the battle goes on until its
	/// death event has been dequeued.
	/// </summary>
	private bool IsBattleFinished()
	{
		int deathCount = m_eventQueue.Sum((cmd) => cmd is BattleEventDeath ? 1 : 0);
		
		int playerAlive = Players.Sum((p) => p.Status == CreatureStatus.Alive ? 1 : 0);
		int monsterAlive = Monsters.Sum((p) => p.Status == CreatureStatus.Alive ? 1 : 0);
		
		return deathCount == 0 && (monsterAlive == 0 || playerAlive == 0);
	}

	/// <summary>
	/// HUD callback that decides whether a creature may be clicked. Nothing is selectable without a
	/// current skill.
	/// </summary>
	private bool PlayerTargetSelector(Creature target)
	{
		if (null != m_selectedSkill)
		{
			return m_selectedSkill.CanTarget(target);
		}
		return false;
	}

	/// <summary>
	/// Undoes the target-selection setup. An item skill puts its item back into the inventory,
	/// since the item menu removed it on use. The phase returns to ChooseAction, which asks a
	/// manually controlled creature for a new action.
	/// </summary>
	private void PlayerTargetCancel()
	{
		PlayerHud hud = GetPlayer(m_currentEvent.Owner).GetComponent<PlayerHud>();
		hud.Mode = PlayerHudMode.Default;
		hud.OnPlayerSelected -= PlayerTargetHandler;
		hud.CanPlayerSelect -= PlayerTargetSelector;
		hud.OnSelectionCancel -= PlayerTargetCancel;
		MessageLog.ClearStatus();
		if (m_selectedSkill is UseItemSkill)
			Game.Inventory.Add(((UseItemSkill)m_selectedSkill).Item);
		m_selectedSkill = null;
        m_selectedTargets = null;
		Phase = BattlePhases.ChooseAction;
	}

	/// <summary>
	/// Adds the clicked creature to the target list. When the skill's targeting has the All bit,
	/// one click does not finish the selection.
	/// </summary>
	private void PlayerTargetHandler(Creature selected)
	{
        if (m_selectedTargets == null)
        {
            m_selectedTargets = new List<Creature>();
        }
        m_selectedTargets.Add(selected);
		if ((m_selectedSkill.GetTargeting(m_currentEvent.Owner) & SkillTargetingMode.All) == 0)
		{
			m_userTargetSelected = true;
		}
	}
	
	/// <summary>
	/// Moves only this creature's command events later by delay, leaving its other events where
	/// they are. Example: a command at 150 delayed by 20 is requeued at 170. The matches are copied
	/// to a list first because the queue is changed while they are being requeued.
	/// </summary>
	public void DelayCommand(Creature creature, int delay)
	{
		var commands = m_eventQueue.Where((e) => e is BattleEventCommand && e.Owner == creature).ToList();
		
		m_eventQueue.RemoveAll((e) => commands.Contains(e));
		
		foreach (var command in commands)
		{
			command.Time += delay;
			m_eventQueue.Enqueue(command, command.Time);
		}
	}

	/// <summary>
	/// Moves every event owned by the creature, skill events included, in the same way as
	/// DelayCommand.
	/// </summary>
	public void DelayAllCommands(Creature creature, int delay)
	{
        var commands = m_eventQueue.Where((e) => e.Owner == creature).ToList();
		
		m_eventQueue.RemoveAll((e) => commands.Contains(e));
		
		foreach (var command in commands)
		{
			command.Time += delay;
			m_eventQueue.Enqueue(command, command.Time);
		}
	}

	/// <summary>
	/// Draws the debug monster stats, the auto-battle toggle, the action button row while a user
	/// action is awaited, and the status icons of the hovered monster.
	/// </summary>
	private void OnGUI()
	{
		// Configure layout
		GUI.depth = GUIDepth;

        if (DisplayStats)
        {
            // Display all monster hp on the battle queue
            float y = 0.0f;
            // Each monster gets one stats line, 11 units below the previous one.
            foreach (Creature c in Monsters)
            {
                GameUI.Label(new Rect(GameUI.BattleProfileWidth * GameUI.Scale + 4, y, 240 * GameUI.Scale, 32),
                    string.Format(c.ClassName + "(" + c.Level + ") : HP {0}/{1} MP {5}/{6} A {2}/D {3}/E {4}",
                    c.Stats.HP, c.Stats.MaxHP, c.Stats.Attack, c.Stats.Defense, c.Stats.Dodge, c.Stats.MP, c.Stats.MaxMP));
                y += 11;
            }
        }

		GameUI.Setup();

        float spacing = GameUI.ButtonSpacing * 4;
        float width = GameUI.ButtonWidth;
        float height = 210 - GameUI.ButtonHeight * 0.5f;
        // The button row is centered in a width of 320: layoutWidth = n*width + (n-1)*spacing and
        // x = (320 - layoutWidth)/2. Example: three buttons of width 40 with spacing 8 give 136,
        // so x = 92.
        float layoutWidth = spacing * (ActionButtons.Length - 1) + width * (ActionButtons.Length);
		float x = (320 - layoutWidth)/2;


        // Select Auto Battle button
        GameUI.ButtonOptions auto = (GameUI.ButtonOptions)((int)GameUI.ButtonOptions.Normal & ~(int)GameUI.ButtonOptions.Normal);
        if (IsAutoBattle)
        {
            auto = GameUI.ButtonOptions.Silent;
        }

        if (GameUI.Button(AutoAttackButtonPos.x, AutoAttackButtonPos.y, AutoAttackButton, auto))
        {
            SelectionMode = ActionSelectMode.None;
            IsAutoBattle = !IsAutoBattle;
            AutoAttackButton.ToolInfo = AutoAttackButton.Name + (IsAutoBattle ? " Enabled" : " Disabled");
            // Returning here skips the action buttons for the rest of this frame after the toggle.
            return;
        }

        if (Phase == BattlePhases.WaitForUserAction)
        {

		    // Buttons are dispatched by Name: "Skill" and "Item" open or close their menus, "Wait"
		    // passes the turn, and any other name uses the basic attack.
		    foreach (var btn in ActionButtons)
		    {
                var act = btn.Name;
                if (GameUI.Button(x, height, btn, GameUI.ButtonOptions.Silent))
			    {
				    if ("Skill" == act)
				    {
					    if (SelectionMode != ActionSelectMode.Skills)
					    {
                            SelectionMode = ActionSelectMode.Skills;
						    BattleSkillUI hud = Instantiate(BattleSkillMenu) as BattleSkillUI;
                            hud.Executor = m_currentEvent.Owner as Character;
                            hud.SkillMode = SkillType.Combat;
						    m_activeMenu = hud.gameObject;
						    // Choosing a skill in the menu records it and raises the flag that
						    // WaitForUserAction consumes on the next Update.
						    hud.OnUsed += (skill) =>
						    {
							    m_selectedSkill = skill;
							    m_userActionSelected = true;
						    };
						    hud.OnCancel += () => { SelectionMode = ActionSelectMode.None; };
					    }
					    else
					    {
						    SelectionMode = ActionSelectMode.None;
					    }
				    }
				    else if ("Wait" == act)
				    {
					    // USER WAIT
                        m_userActionSelected = true;
					    m_selectedSkill = null;
					    MessageLog.AddMessage("Wait");
				    }
				    else if ("Item" == act)
				    {
					    if (SelectionMode != ActionSelectMode.Items)
					    {
                            SelectionMode = ActionSelectMode.Items;
						    BattleItemUI hud = Instantiate(BattleItemMenu) as BattleItemUI;
						    hud.Executor = m_currentEvent.Owner as Character;
                            hud.ItemFilter = SkillType.Combat;
						    m_activeMenu = hud.gameObject;
						    hud.OnUsed += (item) =>
						    {
                                // The item is removed from the inventory as soon as it is chosen
                                // and wrapped in a UseItemSkill. PlayerTargetCancel adds it back
                                // if target selection is cancelled.
                                Game.Inventory.Remove(item);
							    UseItemSkill skill = ScriptableObject.CreateInstance<UseItemSkill>();
							    skill.Item = (UsableItem)item;
							    m_selectedSkill = skill;
							    m_userActionSelected = true;
						    };
						    hud.OnCancel += () => { SelectionMode = ActionSelectMode.None; };
					    }
					    else
					    {
						    SelectionMode = ActionSelectMode.None;
					    }
				    }
				    else
				    {
					    m_selectedSkill = m_currentEvent.Owner.AttackSkill;
					    m_userActionSelected = true;
				    }
                }
			    x += width + spacing;
		    }
        }
        else if (Phase == BattlePhases.WaitForUserTarget)
		{
		}

        if (null != m_selectedMonster)
        {
            // Display Status
            var creature = m_selectedMonster.Creature;
            if (creature.StatusEffects != StatusEffects.None)
            {
                int count = 0;
                // Only the low 11 status bits are counted and drawn. The first pass counts the
                // active ones so the row can be centered.
                for (int it = 0; it < 11; ++it)
                {
                    StatusEffects effect = (StatusEffects)(1 << it);
                    if (effect == (creature.StatusEffects & effect))
                    {
                        ++count;
                    }
                }


                // Icons are 8 units apart and centered on 160. Example: three effects give x0 =
                // 148, so the icons sit at 148, 156 and 164.
                float x0 = 160 - count * 4;
                float y = 170;
                for (int it = 0; it < 11; ++it)
                {
                    StatusEffects effect = (StatusEffects)(1 << it);
                    if (effect == (creature.StatusEffects & effect))
                    {
                        // The icon is found by offset from StatusBless, so the icon order has to
                        // follow the StatusEffects bit order.
                        TextureAtlasEntry icon = GameUI.FindIcon(IconTypes.StatusBless + it);
                        GameUI.DrawTexture(GameUI.Icons, icon, x0, y, TextAlignment.Left);
                        x0 += 8;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Monster actors target the Players list, and every other actor targets Monsters.
	/// </summary>
	public Creature SelectDefaultTarget(Creature actor)
    {
        List<Creature> targetParty = actor is Monster ? Players : Monsters;
        return SelectDefaultTarget(actor, targetParty);
	}

    /// <summary>
    /// Picks a random living target. It tries each of these in turn and uses the first that finds
    /// anyone: front-row creatures at the actor's own position, then front-row creatures whose
    /// position equals the actor's position combined with Center, then front-row Center creatures,
    /// then any front-row creature, then any living creature. It returns null, with an error
    /// logged, when none are alive.
    /// </summary>
    public static Creature SelectDefaultTarget(Creature actor, IEnumerable<Creature> targetParty)
    {
		Creature target = null;

		var valids = targetParty.Where((c) => c != null && c.Status == CreatureStatus.Alive && c.BattlePosition == actor.BattlePosition && c.BattleRow == BattleRow.Front).ToArray();
		if (valids.Length == 0)
		{
			valids = targetParty.Where((c) => c != null && c.Status == CreatureStatus.Alive && (int)c.BattlePosition == ((int)actor.BattlePosition | (int)BattlePosition.Center) && c.BattleRow == BattleRow.Front).ToArray();
		}
		if (valids.Length == 0)
		{
			valids = targetParty.Where((c) => c != null && c.Status == CreatureStatus.Alive && c.BattlePosition == BattlePosition.Center && c.BattleRow == BattleRow.Front).ToArray();
		}
		if (valids.Length == 0)
		{
			valids = targetParty.Where((c) => c != null && c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Front).ToArray();
		}
		if (valids.Length == 0)
		{
			valids = targetParty.Where((c) => c != null && c.Status == CreatureStatus.Alive).ToArray();
		}
		if (valids.Length > 0)
		{
			target = valids[MyRandom.Range(0, valids.Length)];
		}

		if (target == null)
		{
			Debug.LogError("No target available for " + actor);
		}
        return target;
	}

	/// <summary>
	/// Each registered object is expected to carry a BattleAction component, because
	/// WaitForCompletion calls IsDone on it.
	/// </summary>
	public void AddAction(GameObject action)
	{
		m_actions.Add(action);
	}

	[ContextMenu("Show Command Queue")]
	public void ShowCommandQueue()
	{
        Debug.Log(string.Format("Battle: {0}", m_battleTime));
        if (m_currentEvent != null)
        {
            Debug.Log(string.Format("\tCurrent: {0}: {1}", m_currentEvent.Time, m_currentEvent.ToString()));
        }
		foreach (var cmd in m_eventQueue)
		{
			Debug.Log(string.Format("\t{0}: {1}", cmd.Time, cmd.ToString()));
		}
	}

	/// <summary>
	/// Finds the dungeon player object whose PartyComponent holds the creature's party. It returns
	/// null when there is no such object, as for monsters.
	/// </summary>
	private GameObject GetPlayer(Creature creature)
	{
		foreach (Transform transform in Dungeon.Instance.Players)
		{
			var party = transform.GetComponent<PartyComponent>();
            if (party.Party == creature.Party)
            {
                return transform.gameObject;
            }
		}

        return null;
	}

    /// <summary>
    /// Builds a target list for a skill from the creature's own point of view, choosing sides by
    /// whether self is in Players. Exact Self, All and Enemy modes are handled first. Then, with
    /// the Friend flag, the result is the whole own party (All flag set) or one random member of
    /// it. Otherwise it is the whole enemy side (All flag) or one random enemy. Dead creatures are
    /// removed at the end.
    /// </summary>
    public List<Creature> SelectTarget(Creature self, Skill skill)
    {
        List<Creature> selfParty;
        List<Creature> targetParty;
        if (Players.Contains(self))
        {
            selfParty = Players;
            targetParty = Monsters;
        }
        else
        {
            targetParty = Players;
            selfParty = Monsters;
        }
        List<Creature> creatures = new List<Creature>();
        creatures.Add(self);

        SkillTargetingMode mode = skill.GetTargeting(self); 

        List<Creature> selectList = new List<Creature>();
        if (mode == SkillTargetingMode.Self)
        {
            selectList.Add(self);
        }
        else if (mode == SkillTargetingMode.All)
        {
            selectList.AddRange(selfParty);
            selectList.AddRange(targetParty);
        }
        else if (mode == SkillTargetingMode.Enemy)
        {
            Creature target = BattleManager.SelectDefaultTarget(self, targetParty);
            selectList.Add(target);
        }
        else if ((mode & SkillTargetingMode.Friend) == SkillTargetingMode.Friend)
        {
            if ((mode & SkillTargetingMode.All) == SkillTargetingMode.All)
            {
                selectList.AddRange(selfParty);
            }
            else
            {
                selectList.Add(RandomEx.FromArray(selfParty));
            }
        }
        else if ((mode & SkillTargetingMode.All) == SkillTargetingMode.All)
        {
            selectList.AddRange(targetParty);
        }
        else  
        {
            selectList.Add(RandomEx.FromArray(targetParty));
        }
        selectList.RemoveAll(t => t.Status != CreatureStatus.Alive);

        return selectList;
    }


    /// <summary>
    /// Health bands as a fraction of max HP: below 1/6 is red, below 1/3 is orange, below 2/3 is
    /// yellow, and anything else is green. Example: 0.5 gives yellow.
    /// </summary>
    private Color ColorFromHealth(float health)
    {
        if (health < 1.0f/6.0f)
        {
            return Color.red;
        }
        else if (health < 2.0f/6.0f)
        {
            return new Color(1, 0.5f, 0, 1);
        }
        else if (health < 4.0f/6.0f)
        {
            return Color.yellow;
        }
        return Color.green;
    }

    private Color GetHitColor(RaycastHit hit)
    {
        // Maps the local hit point to texture coordinates by scaling by 0.1 and shifting by 0.5,
        // so local x and z from -5 to 5 cover 0 to 1. The main texture's offset and scale are then
        // applied. Example: local x = 2.5 gives u = 0.75.
        Vector3 localHit = hit.collider.transform.InverseTransformPoint(hit.point);
        Vector3 uvPos = localHit * 0.1f + new Vector3(0.5f, 0.5f, 0.5f);
        Vector2 uv = new Vector2(uvPos.x, 1 - uvPos.z);

        Vector2 txPos = hit.collider.renderer.material.mainTextureOffset + new Vector2(
            uv.x * hit.collider.renderer.material.mainTextureScale.x,
            uv.y * hit.collider.renderer.material.mainTextureScale.y);

        Texture2D tex = hit.collider.renderer.material.mainTexture as Texture2D;
        int ix = (int)(txPos.x * tex.width);
        // The pixel row is counted from the bottom, so it works out to about txPos.y times the
        // height.
        int iy = tex.height - (int)((1.0 - txPos.y) * tex.height);
        Color color = tex.GetPixel(ix, iy);
        return color;
    }

	/// <summary>
	/// Shows details of the nearest living battle monster under the mouse in the status line. Hits
	/// on fully transparent texture pixels are skipped, so the clear parts of a monster's texture
	/// do not count. How much is shown depends on the recorded kill count for that monster's name.
	/// </summary>
	private void UpdateMonsterInfo()
	{
		// get mouse position etc.
		m_selectedMonster = null;
    
    	Rect screenRect = Camera.main.pixelRect;
    	if (!screenRect.Contains(Input.mousePosition))
    	{
    		// Skip raycast
    		return;
    	}
    
    	Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
    	int mask = 1 << m_monsterInfoLayer;
    	// The status line is cleared before the raycast, so it stays empty when nothing qualifies.
    	MessageLog.ClearStatus();
    	
        var hits = Physics.RaycastAll(ray, Mathf.Infinity, mask);
        // Hits are sorted by distance so that the nearest qualifying monster is found first and
        // the loop can stop there.
        Array.Sort(hits, (h0, h1) => h0.distance.CompareTo(h1.distance));

        foreach (RaycastHit hit in hits)
        {
            var gob = hit.collider.gameObject;
            var monster = gob.GetComponent<MonsterController>();

            // The collider may belong to a child object, so the parents are walked upward until a
            // MonsterController is found or the root is passed.
            while (null == monster && gob != null)
            {
                gob = gob.transform.parent != null ? gob.transform.parent.gameObject : null;
                if (null != gob)
                {
                    monster = gob.GetComponent<MonsterController>();
                }
            }
    	    if (null != monster && monster.Creature.Status == CreatureStatus.Alive && Monsters.Contains(monster.Creature))
    	    {
                var color = GetHitColor(hit);
                if (color.a == 0)
                {
                    continue;
                }

                m_selectedMonster = monster;

                int kc = WorldDB.GetValue("# " + monster.Creature.Name + " Killed");

                if (kc > 0)
                {
                    var msg = new List<string>();

                    var header = string.Empty;
                    // After five kills, the level relative to the monster's class is shown: max(1,
                    // 1 + TotalLevel - class Level). Example: class level 3 and total level 5 give
                    // Lv 3.
                    if (kc >= 5)
                    {
                        int qq = Mathf.Max(1, 1 + monster.Creature.TotalLevel - monster.Creature.MonsterClass.Level);
                        header += "Lv " + qq + " ";
                    }
                    header += monster.Creature.Name;
                    msg.Add(header);
                    // Subtracting the monster's total level means stronger monsters need more
                    // kills before the later details appear. Example: 30 kills of a level 8
                    // monster leave 22, which is enough for exact HP (20 or more) and the strong
                    // resistances (10 or more), but not the full resistance list (40).
                    kc -= monster.Creature.TotalLevel;

                    header = string.Empty;
                    float health = (float)monster.Creature.Stats.HP / (float)monster.Creature.Stats.MaxHP;
                    var hpcolor = ColorFromHealth(health);

                    if (kc >= 20)
                    {
                        header += GameUI.FormatColor(monster.Creature.Stats.HP.ToString(), hpcolor) + "/" + monster.Creature.Stats.MaxHP + " HP";
                    }
                    else if (kc > 5)
                    {
                        if (health < 1.0f/6.0f)
                        {
                            header += GameUI.FormatColor("Dying", hpcolor);
                        }
                        else if (health < 2.0f/6.0f)
                        {
                            header += GameUI.FormatColor("Hurt", hpcolor);
                        }
                        else if (health < 4.0f/6.0f)
                        {
                            header += GameUI.FormatColor("Injured", hpcolor);
                        }
                        else 
                        {
                            header += GameUI.FormatColor("Healthy", hpcolor);
                        }
                    }
                    if (string.Empty != header)
                    {
                        msg.Add(header);
                    }

                    header = string.Empty;
                    // At 40 or more, every resistance of -25 or less, or 25 or more, is listed
                    // with a color for its band. From 10 to 39, only -50 or less and 100 or more
                    // are listed.
                    if (kc >= 40)
                    {
                        for (int it = 0; it < (int)DamageTypes.Count; ++it)
                        {
                            DamageTypes damageType = (DamageTypes)it;
                            int resist = monster.Creature.Resistances.GetResistance(damageType);
                            if (resist <= -50)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.red) + " ";
                            }
                            else if (resist <= -25)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.yellow) + " ";
                            }
                            else if (resist >= 100)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.green) + " ";
                            }
                            else if (resist >= 50)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.white) + " ";
                            }
                            else if (resist >= 25)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.grey) + " ";
                            }
                        }
                    }
                    else if (kc >= 10)
                    {
                        for (int it = 0; it < (int)DamageTypes.Count; ++it)
                        {
                            DamageTypes damageType = (DamageTypes)it;
                            int resist = monster.Creature.Resistances.GetResistance(damageType);
                            if (resist <= -50)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.red) + " ";
                            }
                            else if (resist >= 100)
                            {
                                header += GameUI.FormatColor(PlayerInventoryHud.GetResistanceName(damageType), Color.green) + " ";
                            }
                        }
                    }
                    if (string.Empty != header)
                    {
                        msg.Add(header);
                    }
                    
                    // A spacer line is added when the monster has status effects, and OnGUI draws
                    // the matching icons for m_selectedMonster.
                    if (monster.Creature.StatusEffects != StatusEffects.None)
                    {
                        msg.Add("  ");
                    }
                    MessageLog.SetStatus(msg);
                }
                else
                {
                    var msg = new List<string>();
                    msg.Add("Unknown Monster");

                    if (monster.Creature.StatusEffects != StatusEffects.None)
                    {
                        msg.Add("  ");
                    }
                    MessageLog.SetStatus(msg);

                }
                break;
            }
		}
	}

    /// <summary>
    /// Original material settings of each faded object, stored in renderer-then-material order.
    /// FadeOutItems creates the dictionary, and FadeInItems discards it.
    /// </summary>
    private Dictionary<GameObject, List<MaterialBackup>> m_backups;

    /// <summary>
    /// Fades interactive objects on the given grid cell that are found with the item layer mask.
    /// Traps and objects without an InteractiveObject component are left as they are.
    /// </summary>
    private void FadeOutItems(Point pos)
    {
        var gm = Dungeon.Instance.GetComponent<BlockGridManager>();
        var items = gm.FindObjects(pos, GameManager.Layers.ItemMask);
        if (null == m_backups)
        {
            m_backups = new Dictionary<GameObject, List<MaterialBackup>>();
        }
        foreach (var item in items)
        {
            InteractiveObject io = item.GetComponent<InteractiveObject>();
            if (null != io && !(io is Trap))
            {
                FadeOut(item);
            }
        }
    }

    /// <summary>
    /// Restores every faded object and drops the backups. BeginBattle has created the dictionary
    /// through FadeOutItems before EndBattle calls this.
    /// </summary>
    private void FadeInItems()
    {
        foreach (var key in m_backups.Keys)
        {
            FadeIn(key);
        }
        m_backups = null;
    }

    private void FadeOut(object obj)
    {
        GameObject o = obj as GameObject;
        // An object that has already been faded is skipped. Otherwise a second pass, for example
        // when the same object is found on both cells, would save the transparent state as its
        // original.
        if (m_backups.ContainsKey(o))
        {
            return;
        }

        Renderer[] rends = o.GetComponentsInChildren<Renderer>();
        var backups = new List<MaterialBackup>();
        foreach (Renderer r in rends)
        {
            // Renderer.materials returns this renderer's own material instances, so changing them
            // does not affect other objects that share the material.
            foreach (Material m in r.materials)
            {
                var backup = new MaterialBackup();
                backup.shader = m.shader;
                backup.color = m.color;

                backups.Add(backup);

                m.shader = TurnManager.Instance.TransparentShader;
                // Alpha is cut to a fifth. Example: 1.0 becomes 0.2.
                m.color = new Color(m.color.r, m.color.g, m.color.b, m.color.a * 0.2f);
            }
        }
        m_backups[o] = backups;
    }

    private void FadeIn(object obj)
    {
        GameObject o = obj as GameObject;
        
        Renderer[] rends = o.GetComponentsInChildren<Renderer>();
        var backups = m_backups[o];


        // Backups are matched by a running index, so the renderers and materials must be in the
        // same order and number as when FadeOut ran.
        int ix = 0;
        foreach (Renderer r in rends)
        {
            foreach (Material m in r.materials)
            {
                var backup = backups[ix];
                m.shader = backup.shader;
                m.color = backup.color;
                ix++;
            }
        }
    }
}
