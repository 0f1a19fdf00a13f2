/*
 * Runs the dungeon's turn cycle and switches between exploring, battles, item interactions and
 * ending an adventure. Update dispatches on the mode. In Adventure mode, UpdateTurnPhase advances
 * a state machine by at most one step per frame: it waits for the user, broadcasts turn messages
 * through Game, and holds in WaitForCompletion while any BlockMoveController is moving. The End
 * phase checks for a wiped-out party, creatures facing players (which start a battle through
 * BattleManager) and items under players (which start Interact mode). BattleOver and EndAdventure
 * return control, and rewards and dialogs all pass through GiveReward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Awake fetches this BattleManager and disables it; only the End phase re-enables it, and
/// BattleOver disables it again.
/// </summary>
[RequireComponent(typeof(BattleManager))]
public class TurnManager : MonoBehaviour
{
    public Shader TransparentShader;
    /// <summary>
    /// Seconds WaitForUser waits before advancing on its own; 0 turns the timeout off, so the turn
    /// advances only after UserActed.
    /// </summary>
    public float TimeLimit;
    /// <summary>
    /// Gates the Debug.Log calls for phase changes, timeouts, blocked battles, battles and
    /// interactions.
    /// </summary>
    public bool EnableLogging;

    /// <summary>
    /// CleanupAdventure invokes this once with the result and then clears it, so listeners must
    /// register again for each adventure.
    /// </summary>
    public Action<AdventureResult> OnEndAdventure;
    public UIDialog Dialog;
    public LevelUpDialogUI LevelUpDialog;
    public AudioClip LevelUpSound;
    public int MaxDemoLevel = 6;

    /// <summary>
    /// One turn runs WaitForUser, UpdatePlayer, WaitForCompletion, Begin, Update,
    /// WaitForCompletion, End, then back to WaitForUser. Awake and OnEnable start at Begin, so the
    /// first turn does not wait for input.
    /// </summary>
    private enum TurnPhases
    {
        WaitForUser,
        UpdatePlayer,
        Begin,
        Update,
        WaitForCompletion,
        End
    }

    /// <summary>
    /// Seconds spent in WaitForUser; reset only when the End phase finishes normally.
    /// </summary>
    private float m_timer;
    /// <summary>
    /// Counts turns and is incremented only when WaitForUser advances; it is read only in log
    /// messages.
    /// </summary>
    private int m_turn;
    /// <summary>
    /// Set by UserActed during WaitForUser; cleared when that phase advances.
    /// </summary>
    private bool m_userActed;
    /// <summary>
    /// Layer mask for the raycast that checks whether anything stands between two facing creatures.
    /// </summary>
    private int m_monsterCollisionMask;
    private BlockGridManager m_grid;

    public AdventureType AdventureType;
    /// <summary>
    /// Set by the first instance to Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static TurnManager Instance { get; private set; }
    /// <summary>
    /// Players are recognised only by the "Player" tag.
    /// </summary>
    public bool IsPlayer(GameObject obj)
    {
        return obj.CompareTag("Player");
    }

    private BattleManager m_battleManager;
    /// <summary>
    /// Returns null whenever the component is disabled, which is everywhere outside a battle. Code
    /// in this class uses m_battleManager directly instead.
    /// </summary>
    public BattleManager BattleManager { get { return m_battleManager.enabled ? m_battleManager : null; } }


    private TurnPhases m_phase;
    /// <summary>
    /// The phase WaitForCompletion moves to once nothing is moving: Begin after UpdatePlayer, End
    /// after Update.
    /// </summary>
    private TurnPhases m_nextPhase;
    /// <summary>
    /// Adventure runs the turn loop. Battle leaves control with BattleManager until BattleOver.
    /// Interact polls the current item each frame. InteractUI does nothing in Update. EndAdventure
    /// runs cleanup for one frame.
    /// </summary>
    public enum TurnModes
    {
        Adventure,
        Battle,
        Interact,
        InteractUI,
        EndAdventure
    }
    /// <summary>
    /// Public field and the Mode property share this storage.
    /// </summary>
    public TurnModes m_mode;
    public TurnModes Mode
    {
        get { return m_mode; }
        set { m_mode = value; }
    }

    /// <summary>
    /// None while an adventure runs; EndAdventure sets it and the next Update acts on it.
    /// </summary>
    private AdventureResult m_adventureResult;
    /// <summary>
    /// Item in use during Interact mode. It stays enabled while active and is disabled and cleared
    /// when its Interact returns false.
    /// </summary>
    private InteractiveObject m_interactiveItem;
    private bool m_buyScreenShown;

    /// <summary>
    /// While true, Update returns at once, freezing the turn loop, interactions and the map
    /// countdown.
    /// </summary>
    private bool m_paused;
    public bool Paused
    {
        get
        {
            return m_paused;
        }
        set
        {
            m_paused = value;
        }
    }

    /// <summary>
    /// Frame countdown. It is 2 while the active player's map is open and drops by 1 per
    /// Adventure-mode frame, so CanInteract stays false for two frames after the map closes.
    /// </summary>
    private int m_wasMapOpen;

    /// <summary>
    /// True only in Adventure mode, when not paused, with the active player's MapUI disabled and
    /// the map countdown at 0. Requires Instance and Dungeon.Instance to be set.
    /// </summary>
    public static bool CanInteract
    {
        get
        {
            return Instance.Mode == TurnModes.Adventure && !Instance.Paused &&
                   (!Dungeon.Instance.GetActivePlayer().GetComponent<MapUI>().enabled &&
                    Instance.m_wasMapOpen == 0);
        }
    }

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Every bit set except the MonsterInfo layer's bit, so the raycast ignores that layer
        // only.
        m_monsterCollisionMask = ~(1 << LayerMask.NameToLayer("MonsterInfo"));
        m_timer = 0.0f;
        m_turn = 0;
        m_userActed = false;
        m_adventureResult = AdventureResult.None;


        // The grid is looked up on the GameObject named "Dungeon"; its events drive all the enter
        // and exit handlers below.
        m_grid = GameObject.Find("Dungeon").GetComponent<BlockGridManager>();
        if (null == m_grid)
        {
            Debug.LogError("No grid manager found");
        }

        // Each grid event goes first to the OnObject handler for any object, then to the OnPlayer
        // handler if the object is tagged Player.
        m_grid.OnExit += (obj, pos) =>
        {
            OnObjectExited(obj.gameObject, pos);
            if (IsPlayer(obj.gameObject)) OnPlayerExited(obj.gameObject, pos);
        };
        m_grid.OnEnter += (obj, pos) =>
        {
            OnObjectEnter(obj.gameObject, pos);
            if (IsPlayer(obj.gameObject)) OnPlayerEnter(obj.gameObject, pos);
        };
        m_grid.OnEntered += (obj, pos) =>
        {
            OnObjectEntered(obj.gameObject, pos);
            if (IsPlayer(obj.gameObject)) OnPlayerEntered(obj.gameObject, pos);
        };
        m_battleManager = GetComponent<BattleManager>();
        if (null == m_grid)
        {
            Debug.LogError("No battle manager found");
        }

        m_battleManager.enabled = false;

        m_timer = 0.0f;
        // Starting at Begin sends the first turn's messages without user input.
        m_phase = TurnPhases.Begin;
        m_mode = TurnModes.Adventure;

        AdventureType = AdventureType.Dungeon;
    }

    /// <summary>
    /// Runs on every re-enable and resets mode, phase, result and timer; m_turn and m_userActed are
    /// kept.
    /// </summary>
    void OnEnable()
    {
        m_timer = 0.0f;
        m_mode = TurnModes.Adventure;
        m_phase = TurnPhases.Begin;
        m_adventureResult = AdventureResult.None;
        m_buyScreenShown = false;
    }

    /// <summary>
    /// Private and not called in this class, so only Unity's name-based
    /// SendMessage/BroadcastMessage reaches this and GameModeChanged.
    /// </summary>
    void GameLoaded()
    {
        Mode = TurnModes.Adventure;
    }

    void GameModeChanged()
    {
        Mode = TurnModes.Adventure;
    }


    void Update()
    {
        if (Paused)
            return;
        if (m_mode == TurnModes.Adventure)
        {
            // EndAdventure only records a result; the mode changes this frame and cleanup runs on
            // the next frame, so it never runs inside the call that ended the adventure.
            if (m_adventureResult != AdventureResult.None)
            {
                m_mode = TurnModes.EndAdventure;
            }
            else
            {
                UpdateTurnPhase();
            }
        }
        else if (m_mode == TurnModes.Interact)
        {
            UpdateInteractiveItem();
        }
        else if (m_mode == TurnModes.InteractUI)
        {
            //nothing
        }
        else if (m_mode == TurnModes.EndAdventure)
        {
            // Result and mode are reset so the next adventure starts clean. SoloDungeonTown
            // returns to Town; any other type goes to World unless the game is already in Extro.
            CleanupAdventure(m_adventureResult);
            m_adventureResult = AdventureResult.None;
            m_mode = TurnModes.Adventure;
            if (AdventureType == AdventureType.SoloDungeonTown)
                Game.SetMode(GameMode.Town);
            else
            {
                if(Game.CurrentMode != GameMode.Extro)
                    Game.SetMode(GameMode.World);
            }
        }

        // The map countdown only runs in Adventure mode, so it is frozen during battles and
        // interactions.
        if (Mode == TurnModes.Adventure)
        {
            if (Dungeon.Instance != null && Dungeon.Instance.GetActivePlayer() != null &&
                Dungeon.Instance.GetActivePlayer().GetComponent<MapUI>().enabled)
            {
                m_wasMapOpen = 2;
            }
            else
            {
                m_wasMapOpen = Mathf.Max(0, m_wasMapOpen - 1);
            }
        }

    }

    /// <summary>
    /// Each call makes at most one step. A case either moves m_phase on or returns early to retry
    /// on the next frame.
    /// </summary>
    private void UpdateTurnPhase()
    {
        switch (m_phase)
        {
            case TurnPhases.WaitForUser:
                {
                    bool advancePhase = m_userActed;
                    // Example: with TimeLimit 5 and 0.02 s frames, m_timer reaches 5 after 250
                    // frames and the turn advances without user input.
                    if (TimeLimit != 0.0f)
                    {
                        m_timer += Time.deltaTime;
                        if (m_timer >= TimeLimit)
                        {
                            advancePhase = true;
                            if (EnableLogging)
                                Debug.Log("Turn Timeout");
                        }
                    }
                    if (advancePhase)
                    {
                        m_userActed = false;
                        
                        m_turn++;
                        m_phase = TurnPhases.UpdatePlayer;
                        if (EnableLogging)
                            Debug.Log("Turn " + m_turn + ": " + m_phase);
                        
                    }
                }
                break;

            case TurnPhases.UpdatePlayer:
                {
                    // Players act first; WaitForCompletion then holds until their moves finish
                    // before Begin.
                    Game.BroadcastMessage("UpdatePlayerTurn");
                    m_phase = TurnPhases.WaitForCompletion;
                    m_nextPhase = TurnPhases.Begin;
                    if (EnableLogging)
                        Debug.Log("Turn " + m_turn + ": " + m_phase);
                    break;
                }

            case TurnPhases.Begin:
                {
                    Game.BroadcastMessage("BeginTurn");
                    m_phase = TurnPhases.Update;
                    if (EnableLogging)
                        Debug.Log("Turn " + m_turn + ": " + m_phase);
                }
                break;
            case TurnPhases.Update:
                {
                    Game.BroadcastMessage("UpdateTurn");
                    m_phase = TurnPhases.WaitForCompletion;
                    m_nextPhase = TurnPhases.End;
                    if (EnableLogging)
                        Debug.Log("Turn " + m_turn + ": " + m_phase);
                }
                break;
            // Scans every active GameObject each frame. Any BlockMoveController still moving
            // returns without changing phase.
            case TurnPhases.WaitForCompletion:
                {
                    //Wait for all movement to complete before going on
                    UnityEngine.Object[] objects = GameObject.FindObjectsOfType(typeof(GameObject));
                    foreach (GameObject gameObj in objects)
                    {
                        
                        BlockMoveController bmc = gameObj.GetComponent<BlockMoveController>();
                        if (null != bmc &&  bmc.IsMoving())
                            return;
                    }
                    m_phase = m_nextPhase;
                    if (EnableLogging)
                        Debug.Log("Turn " + m_turn + ": " + m_phase);
                    break;
                }
            case TurnPhases.End:
                {
                    // Stays true only if every player's party has no living members, including
                    // when Players is empty.
                    bool allPlayersDead = true;
                    foreach (Transform player in Dungeon.Instance.Players)
                    {
                        Party party = player.GetComponent<PartyComponent>().Party;

                        if (party.NumLivingMembers != 0)
                            allPlayersDead = false;
                    }

                    if (allPlayersDead)
                    {

                        // Every active member of each wiped party gets one MissionFailures.
                        foreach (Transform player in Dungeon.Instance.Players)
                        {
                            Party party = player.GetComponent<PartyComponent>().Party;

                            if (party.NumLivingMembers == 0)
                            {
                                foreach (Character member in party.ActiveMembers)
                                {
                                    member.Info.AdjustValue("MissionFailures", 1);
                                }
                            }
                        }

                        // The break skips EndTurn and leaves the phase at End; the next Update
                        // switches to EndAdventure mode.
                        EndAdventure(AdventureResult.PartyDestroyed);
                        break;
                    }


                    // For each object in this grid layer, the cell it faces is checked for a
                    // creature.
                    var items = m_grid.AllObjectInLayer(1024);
                    foreach (var gameObj in items)
                    {
                        // Truncated position plus the rounded facing. Example: at (3.0, 5.0)
                        // facing +x, the faced cell is (4, 5).
                        int x = (int)gameObj.transform.position.x + Mathf.RoundToInt(gameObj.transform.forward.x);
                        int z = (int)gameObj.transform.position.z + Mathf.RoundToInt(gameObj.transform.forward.z);
                        // Only the first creature found in the faced cell, list[0], is considered.
                        var list = m_grid.FindObjects(  new Point(x, z), GameManager.Layers.CreatureMask);
                        if (list.Count > 0)
                        {

                            // Whichever of the pair is tagged Player becomes player, preferring
                            // the faced creature; the other becomes enemy. If neither is a player,
                            // the pair is skipped.
                            GameObject player = IsPlayer(list[0]) ? list[0] : IsPlayer(gameObj) ? gameObj : null;
                            GameObject enemy = list[0] == player ? gameObj : list[0];

                            if (null != player)
                            {
                                var playerController = player.GetComponent<PlayerController>();
                                // A player whose controller is disabled has been set aside by an
                                // earlier team encounter and cannot trigger another.
                                if (!playerController.enabled)
                                    continue;

                                // Casts 1 unit forward from half a unit above the facing object.
                                // Any hit outside MonsterInfo means something is in the way, so no
                                // battle starts this turn.
                                Ray ray = new Ray(gameObj.transform.position + new Vector3(0.0f, 0.5f, 0.0f), gameObj.transform.forward);
                                RaycastHit hit;

                                if (Physics.Raycast(ray, out hit, 1.0f, m_monsterCollisionMask))
                                {
                                    if (EnableLogging)
                                        Debug.Log(string.Format("{0}: Battle blocked by {1}", gameObj, hit.collider.gameObject));
                                }
                                else
                                {
                                    //monster encountered

                                    if (null != enemy.GetComponent<MonsterWander>())
                                    {
                                        if (EnableLogging)
                                            Debug.Log(string.Format("Battle: {0} vs {1}", list[0], gameObj));

                                        // Only an enemy with MonsterWander starts a battle.
                                        var monster = enemy.GetComponent<MonsterWander>();

                                        // With team groups, each player that meets the group while
                                        // more than one controller is enabled is disabled and
                                        // skipped. Example with 3 players: the first two
                                        // encounters set players aside; the third, with count 1,
                                        // starts the battle.
                                        if (monster.GroupType == MonsterGroup.Team)
                                        {
                                            int count = Dungeon.Instance.Players.Sum(p => p.GetComponent<PlayerController>().enabled ? 1 : 0);

                                            if (count > 1)
                                            {
                                                playerController.enabled = false;

                                                if (Dungeon.Instance.GetActivePlayer() == player.transform)
                                                {
                                                    int index = Dungeon.Instance.Players.IndexOf(player.transform);

                                                    // Round-robin to the next enabled player. It
                                                    // terminates because count > 1 means at least one
                                                    // other controller is still enabled.
                                                    do
                                                    {
                                                        index = (index + 1) % Dungeon.Instance.Players.Count;
                                                    }
                                                    while (!Dungeon.Instance.Players[index].GetComponent<PlayerController>().enabled);

                                                    SetFocusPlayer(Dungeon.Instance.Players[index]);
                                                }

                                                continue;
                                            }
                                        }

                                        m_battleManager.enabled = true;

                                        // The third argument is the non-player object of the pair;
                                        // the fourth is always the facing object gameObj.
                                        m_battleManager.BeginBattle(this, player, gameObj == player ? list[0] : gameObj, gameObj == player ? player : gameObj);
                                        m_mode = TurnModes.Battle;


                                        if (monster.GroupType == MonsterGroup.Team)
                                        {
                                            // Every player set aside by earlier team encounters is
                                            // re-enabled and added to the battle.
                                            foreach (Transform p in Dungeon.Instance.Players)
                                            {
                                                var pc = p.GetComponent<PlayerController>();
                                                if (!pc.enabled)
                                                {
                                                    pc.enabled = true;
                                                    m_battleManager.AddPlayerToBattle(p.gameObject, true, 50);
                                                }
                                            }

                                        }

                                        SetFocusPlayer(player.transform);

                                        // Returning leaves the phase at End, so after BattleOver
                                        // the End checks run again before EndTurn.
                                        return;
                                    }
                                }
                            }
                        }

                    }

                    // Each object found on a player's cell under ItemMask is expected to carry
                    // InteractiveObject. The first whose Interact returns true starts Interact
                    // mode.
                    foreach (Transform p in Dungeon.Instance.Players)
                    {
                        var found = m_grid.FindObjects(p.GetComponent<GridTransform>().Position, GameManager.Layers.ItemMask);
                        if (found.Count > 0)
                        {
                            foreach (var item in found)
                            {
                                var interactive = item.GetComponent<InteractiveObject>();
                                if (interactive.Interact(p.gameObject))
                                {
                                    SetFocusPlayer(p);
                                    if (EnableLogging)
                                        Debug.Log(string.Format("Interaction: {0} with {1}", interactive, p.gameObject));
                                
                                    m_mode = TurnModes.Interact;
                                    m_interactiveItem = interactive;
                                    m_interactiveItem.enabled = true;
                                    // The phase stays End, so the End checks run again once
                                    // Interact mode ends.
                                    return;
                                }
                            }
                        }
                    }

                }
                // Reached only when there was no wipe, no battle and no interaction.
                Game.BroadcastMessage("EndTurn");
                m_timer = 0.0f;
                m_phase = TurnPhases.WaitForUser;
                if (EnableLogging)
                    Debug.Log("Turn " + m_turn + ": " + m_phase);
                break;
        }
    }

    /// <summary>
    /// Starts an interaction with the active player from outside the turn loop, without changing
    /// focus. If Interact returns false, nothing changes.
    /// </summary>
    public void ForceInteraction(InteractiveObject i)
    {
        GameObject p = Dungeon.Instance.GetActivePlayer().gameObject;
        if (i.Interact(p))
        {
            if (EnableLogging)
                Debug.Log(string.Format("Interaction: {0} with {1}", i, p));

            m_mode = TurnModes.Interact;
            m_interactiveItem = i;
            m_interactiveItem.enabled = true;
        }

    }

    /// <summary>
    /// Called each frame in Interact mode, this re-runs Interact for the active player until it
    /// returns false or the item is null. It then leaves Interact mode and calls UserActed, which
    /// has an effect only if the phase is WaitForUser.
    /// </summary>
    private void UpdateInteractiveItem()
    {
        GameObject p = Dungeon.Instance.GetActivePlayer().gameObject;
        if ((null != m_interactiveItem) && true == m_interactiveItem.Interact(p))
        {

        }
        else
        {
            if (null != m_interactiveItem)
                m_interactiveItem.enabled = false;
            m_interactiveItem = null;
            m_mode = TurnModes.Adventure;
            UserActed();
        }
    }

    /// <summary>
    /// Logs the result name to analytics and records it; a second call before the next Update
    /// overwrites the first.
    /// </summary>
    public void EndAdventure(AdventureResult success)
    {
        GoogleAnalytics.LogEvent("endAdventure", success.ToString());

        m_adventureResult = success;

    }

    /// <summary>
    /// For each player, finds its WorldParty (Find yields null if none matches). Each active
    /// member's buffs are ended, then their buffs, effects and status are cleared.
    /// </summary>
    public void CleanupAdventure(AdventureResult success)
    {
        List<WorldParty> wps = new List<WorldParty>();

        foreach (var player in Dungeon.Instance.Players)
        {
            var party = player.GetComponent<PartyComponent>().Party;

            wps.Add(Game.World.Parties.Find(wp => wp.Party == party));

            foreach(var member in party.ActiveMembers)
            {
                foreach (var b in member.Buffs)
                {
                    b.End(member);
                }

                member.StatusEffects = StatusEffects.None;
                member.Buffs.Clear();
                member.Effects.Clear();
            }
        }

        // Dungeon adventures only. After a boss wipe, or an ordinary wipe with more than one
        // tower, wiped parties are healed, disassembled into the first town and their member slots
        // nulled. An ordinary wipe otherwise leaves a tombstone.
        if (AdventureType == AdventureType.Dungeon)
        {
            if (success == AdventureResult.PartyDestroyedBoss ||
                (success == AdventureResult.PartyDestroyed && Dungeon.Instance.NumTowers > 1))
            {
                foreach (var player in Dungeon.Instance.Players)
                {
                    var party = player.GetComponent<PartyComponent>().Party;

                    if (party.NumLivingMembers == 0)
                    {
                        foreach (var member in party.ActiveMembers)
                        {
                            member.Heal();
                        }

                        Game.World.Towns.First().DisassembleParty(party.ActiveMembers);
                        for (int i = 0; i < party.NumMembers; i++)
                        {
                            party.Members[i] = null;
                        }
                    }
                }
            }
            else if (success == AdventureResult.PartyDestroyed)
            {
                Dungeon.Instance.CreateTombstone();
            }

            // Indexed loop: when dwo is DestroyOnExit and Cleared, i is decremented so slot i is
            // visited again; if the object was removed, that slot now holds the next one.
            for (int i = 0; i < Game.World.Objects.Count; i++)
            {
                var obj = Game.World.Objects[i];
                if (obj is DungeonWorldObject)
                {
                    DungeonWorldObject dwo = obj as DungeonWorldObject;
                    dwo.AdventureEnded(wps, success);

                    if (dwo.DestroyOnExit && dwo.Cleared)
                        --i;
                }
            }
        }

        // Invoked at most once per registration because it is cleared right after.
        if (null != OnEndAdventure)
        {
            OnEndAdventure.Invoke(success);
            OnEndAdventure = null;
        }
    }

    /// <summary>
    /// Adds the reward to the dungeon's treasure tally when in a dungeon and to world resources and
    /// inventory in any case. XP goes to the focused party, or to every party when all is true.
    /// Fame rises by xp/4 with integer division, for example 25 for 100 XP.
    /// </summary>
    public void GiveReward(TownResources resources, List<Item> items, int xp, bool all)
    {
        if (Dungeon.Instance != null)
        {
            if (null != resources)
                Dungeon.Instance.Treasure.Resources += resources;
            if (null != items)
                Dungeon.Instance.Treasure.Items.Items.AddRange(items);
            Dungeon.Instance.Treasure.Xp += xp;
        }

        if (null != resources)
            Game.World.Resources += resources;
        if (null != items)
            Game.Inventory.AddRange(items);
        
        bool levelUp = false;
        if (Dungeon.Instance != null)
        foreach (Transform player in Dungeon.Instance.Players)
        {
            Party party = null;
            PlayerHud hud = player.GetComponent<PlayerHud>();
            // SetFocusPlayer enables only the focused player's HUD, so without all only that party
            // is rewarded.
            if(hud.enabled || all)
                party = hud.Party;
            if (party != null && party.NumLivingMembers > 0)
            {

                int count = party.NumLivingMembers;

                // Ceiling division. Example: 100 XP over 3 living members gives (100 + 2) / 3 = 34
                // each, then an XpModifier of 150 gives 34 * 150 / 100 = 51.
                int xpPer = (xp + count - 1) / count;
                foreach (Character member in party.LivingMembers.Reverse())
                {
                    member.XP += xpPer * member.Class.XpModifier / 100;

                    if (member.XP >= member.NextLevelXP)
                    {
                        levelUp = true;
                        // One level-up dialog opens per qualifying member, but the sound plays
                        // once.
                        LevelUpDialogUI ui = UIManager.ShowDialog(LevelUpDialog) as LevelUpDialogUI;
                        ui.Character = member;
                    }
                }
            }
        }
        if(levelUp)
            GameUI.Instance.audio.PlayOneShot(LevelUpSound);

        Game.AddFame(xp/4);
    }
    /// <summary>
    /// Reports the reward to the message log only, with no dialog, and grants it at once to the
    /// focused party.
    /// </summary>
    public void ShowRewardSimple(string msg, TownResources resources, List<Item> items, int xp = 0)
    {
        ShowRewardSimple(msg, resources, items, xp, false);
    }

    /// <summary>
    /// Same as ShowRewardSimple but grants XP to every party.
    /// </summary>
    public void ShowRewardSimpleAll(string msg, TownResources resources, List<Item> items, int xp)
    {
        ShowRewardSimple(msg, resources, items, xp, true);
    }

    private void ShowRewardSimple(string msg, TownResources resources, List<Item> items, int xp, bool all)
    {
        // The message is skipped if empty; then each non-blank line of the treasure description is
        // logged separately.
        if(string.Empty != msg)
            MessageLog.AddMessage(msg);

        var what = GameUIEx.GetTreasureDescription(resources, items, xp);
        var lines = what.Split(new[] { '\n' });
        foreach (var line in lines)
        {
            var trim = line.Trim();

            if (string.Empty != trim)
                MessageLog.AddMessage(trim);
        }
        
        GiveReward(resources, items, xp, all);
    }

    public void ShowReward(string title, TownResources resources, List<Item> items, int xp, bool all)
    {
        this.ShowReward(title, string.Empty, string.Empty, resources, items, xp, all, null);
    }
    public void ShowReward(string title, string prefix, string suffix, TownResources resources, List<Item> items, int xp, bool all)
    {
        this.ShowReward(title, prefix, suffix, resources, items, xp, all, null);
    }
    /// <summary>
    /// Nothing is granted until the player answers the dialog: GiveReward and onDone run from
    /// OnChoice. Text is prefix + description + newline + suffix, and the title gains a newline
    /// when prefix is not empty.
    /// </summary>
    public void ShowReward(string title, string prefix, string suffix, TownResources resources, List<Item> items, int xp, bool all, Action onDone)
    {
        var dialog = UIManager.ShowDialog(Dialog) as AdventureDialogUI;

        dialog.Title = title;
        dialog.Text = prefix;
        if (prefix != string.Empty) dialog.Title += "\n";

        dialog.Text += GameUIEx.GetTreasureDescription(resources, items, xp) + "\n" + suffix;

        dialog.OnChoice = (result) =>
        {
            GiveReward(resources, items, xp, all);
            if(null != onDone)
                onDone();
        };
    }

    public void ShowDialog(string title, string text, Action<string> onChoice = null)
    {
        var dialog = UIManager.ShowDialog(Dialog) as AdventureDialogUI;

        dialog.Title = title;
        dialog.Text = text;
        // Buttons are set to null here; onChoice may be null.
        dialog.Buttons = null;
        dialog.OnChoice = onChoice;
    }

    public void ShowDialogYesNo(string title, string text, Action<string> onChoice)
    {
        var dialog = UIManager.ShowDialog(Dialog) as AdventureDialogUI;

        dialog.Title = title;
        dialog.Text = text;
        // Cancel comes before Ok.
        dialog.Buttons = new[] { GameUI.CancelButton, GameUI.OkButton };
        dialog.OnChoice = onChoice;
    }

    /// <summary>
    /// Resets each player's HUD, ends combat-only buffs and records a Victory or Defeat for each
    /// active member. It then leaves Battle mode and disables BattleManager. A non-boss win totals
    /// loot into a Victory dialog; a boss win grants nothing here. A loss records the result
    /// through EndAdventure.
    /// </summary>
    public void BattleOver(bool playerWins)
    {
        foreach (var playerObj in m_battleManager.PlayerObjects)
        {
            playerObj.GetComponent<PlayerHud>().Reset();

            var party = playerObj.GetComponent<PartyComponent>().Party;
            foreach (Character member in party.ActiveMembers)
            {
                foreach (var b in member.Buffs)
                {
                    if (b.CombatOnly)
                        b.End(member);
                }
                if (playerWins)
                {
                    member.Info.AdjustValue("Victories", 1);
                }
                else
                {
                    member.Info.AdjustValue("Defeats", 1);
                }
            }        
        }

        m_mode = TurnModes.Adventure;
        m_battleManager.enabled = false;

        MessageLog.ClearStatus();

        if (playerWins)
        {
            if (m_battleManager.BossBattle)
            {
            }
            else
            {
                int xp = 0;
                int gold = 0;
                List<Item> items = new List<Item>();
                for (int k = 0; k < m_battleManager.EnemyObjects.Count; k++)
                {
                    GameObject enemyObj = m_battleManager.EnemyObjects[k];
                    var party = enemyObj.GetComponent<PartyComponent>().Party;

                    foreach (Monster mob in party.ActiveMembers)
                    {
                        xp += mob.MonsterClass.GetXpValue(mob.Level);

                        int goldValue = mob.MonsterClass.GetGoldValue(mob.Level);
                        // Example: a gold value of 10 gives MyRandom.Range(8, 13).
                        gold += MyRandom.Range(Mathf.CeilToInt(goldValue * 0.75f), Mathf.CeilToInt(goldValue * 1.25f));

                        float dropRate = mob.MonsterClass.GetItemDropRate(mob.Level);
                        
                        if (MyRandom.Value < dropRate)
                        {
                            // Level and value use the monster class's Level, whereas XP and gold
                            // use mob.Level.
                            int level = mob.MonsterClass.Level - 1;
                            int value = mob.MonsterClass.Level;
                            if (MyRandom.Value < 0.1f)
                                value += 1;

                            items.Add(ItemGenerator.GenerateRandomItem(level, value));
                        }

                        // Each droppable item is rolled on its own, so one monster can drop
                        // several.
                        foreach (var source in mob.MonsterClass.DroppableItems)
                        {
                            if (MyRandom.Value < source.DropRate)
                            {
                                Item newItem = ItemGenerator.Instantiate<Item>(source.Item);
                                items.Add(newItem);
                            }
                        }
                    }
                }

                // Gold goes through the difficulty setting; XP goes through the wizard's power and
                // then difficulty. Only the focused party is rewarded, and only once the dialog is
                // answered.
                TownResources resources = new TownResources() { Gold = gold };
                resources = Game.Difficulty.AdjustResources(resources); 
                xp = Game.CurrentWizard.ApplyPower(xp);
                xp = Game.Difficulty.AdjustXp(xp);

                ShowReward("Victory!", resources, items, xp, false);
            }

            // On any win, boss or not, every enemy object is destroyed immediately after its loot
            // has been read.
            foreach (var playerObj in m_battleManager.EnemyObjects)
            {
                GameObject.DestroyImmediate(playerObj);
            }
        }
        else
        {
            if (m_battleManager.BossBattle)
            {
                EndAdventure(AdventureResult.PartyDestroyedBoss);
            }
            else
            {
                EndAdventure(AdventureResult.PartyDestroyed);
            }
        }
    }

    /// <summary>
    /// Ignored outside WaitForUser, so actions in other phases do not carry over into the next
    /// turn.
    /// </summary>
    public void UserActed()
    {
        if (m_phase == TurnPhases.WaitForUser)
        {
            m_userActed = true;
        }
    }

    /// <summary>
    /// This and the five handlers below forward a grid event to each InteractiveObject on the cell;
    /// objects without one are skipped.
    /// </summary>
    private void OnPlayerEnter(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnPlayerEnter(obj);
            }
        }
    }
    private void OnPlayerEntered(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnPlayerEntered(obj);
            }
        }
    }
    private void OnPlayerExited(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnPlayerExited(obj);
            }
        }
    }

    private void OnObjectEnter(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnObjectEnter(obj);
            }
        }
    }
    private void OnObjectEntered(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnObjectEntered(obj);
            }
        }
    }
    private void OnObjectExited(GameObject obj, Point pos)
    {
        List<GameObject> objs = m_grid.FindObjects(pos, GameManager.Layers.ItemMask);
        foreach (var o in objs)
        {
            InteractiveObject io = o.GetComponent<InteractiveObject>();
            if (null != io)
            {
                io.OnObjectExited(obj);
            }
        }
    }

    /// <summary>
    /// Reads the map state from the enabled HUD (the last one if several are enabled). Only the
    /// focus player's HUD is enabled and the camera moves to that player. An open map carries over
    /// to the new player, and every other HUD and map is disabled.
    /// </summary>
    public void SetFocusPlayer(Transform focusPlayer)
    {
        bool wasMapOn = false;
        foreach (Transform player in Dungeon.Instance.Players)
        {
            PlayerHud hud = player.GetComponent<PlayerHud>();
            if (hud.enabled)
                wasMapOn = hud.GetComponent<MapUI>().enabled;
        }

        foreach (Transform player in Dungeon.Instance.Players)
        {
            PlayerHud hud = player.GetComponent<PlayerHud>();

            if(player == focusPlayer)
            { 
                hud.enabled = true;
                GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
                cam.GetComponent<CameraTransitionManager>().TransitionTo(player);
                if (wasMapOn)
                {
                    hud.GetComponent<MapUI>().enabled = wasMapOn;
                    hud.GetComponent<MapUI>().PlayerTransform = player.GetComponent<GridTransform>();                
                }
            }
            else
            {
                hud.enabled = false;
                hud.GetComponent<MapUI>().enabled = false;
            }
        }
    }

    public XmlSchema GetSchema() { return null; }
}
