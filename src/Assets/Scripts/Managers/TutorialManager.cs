/*
 * Runs the in-game tutorial. A dictionary of named flags records which hints the player has
 * finished, and on every GUI pass OnGUI checks the current game mode and those flags to open an
 * intro dialog or draw blinking hint labels. Flags are set by intro dialog callbacks, inside
 * OnGUI, or by other code through the static SetState. The world, town, turn and battle references
 * that the hints read are cached by GameModeChanged and are used without null checks, so they must
 * be set before the matching mode branch runs. Save and Load keep the flags in a "Tutorial"
 * element.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// The one live instance, assigned in Awake; SetState writes nothing while it is null.
    /// </summary>
    public static TutorialManager Instance;

    #region GUI
    /// <summary>
    /// Copied into GUI.depth at the start of each OnGUI; in Unity IMGUI, lower depths draw above
    /// higher ones.
    /// </summary>
    public int GUIDepth = 0;
    #endregion

    #region World State
    /// <summary>
    /// Keys are hint names. A missing key reads as false through CheckState, so each hint keeps
    /// showing until its flag is set to true.
    /// </summary>
    public Dictionary<string, bool> TutorialState = new Dictionary<string, bool>();
    #endregion

    /// <summary>
    /// Filled only by GameModeChanged; a reference is left unchanged when its object is not found.
    /// </summary>
    WorldUI m_worldUI;
    TownUI m_townUI;
    TurnManager m_turnManager;
    BattleManager m_battleManager;

    /// <summary>
    /// The first instance to wake keeps the slot; any later one destroys its whole GameObject.
    /// </summary>
    void Awake()
    {
        // Ensure there is only one tutorial manager in the game
        if (null != Instance)
            Destroy(gameObject);
        else
            Instance = this;
    }

    /// <summary>
    /// Game moved to a different game mode
    /// </summary>
    void GameModeChanged()
    {
        // Objects are looked up by name, and a lookup that fails keeps the previously cached
        // reference.
        GameObject uiObject = GameObject.Find("WorldUI");
        if (null != uiObject)
        {
            m_worldUI = uiObject.GetComponent<WorldUI>();
        }

        uiObject = GameObject.Find("TownUI");
        if (null != uiObject)
        {
            m_townUI = uiObject.GetComponent<TownUI>();
        }
        
        // TurnManager and BattleManager are both read from the object named AdventureManager.
        uiObject = GameObject.Find("AdventureManager");
        if (null != uiObject)
        {
            m_turnManager = uiObject.GetComponent<TurnManager>();
        }

        uiObject = GameObject.Find("AdventureManager");
        if (null != uiObject)
        {
            m_battleManager = uiObject.GetComponent<BattleManager>();
        }
    }
    /// <summary>
    /// Static so callers need no reference. It overwrites any earlier value for the same key and
    /// does nothing when no instance exists.
    /// </summary>
    public static void SetState(string state, bool value)
    {
        if (null != Instance)
        {
            Instance.TutorialState[state] = value;
        }
    }
    /// <summary>
    /// Returns the stored flag, or false when the key was never set.
    /// </summary>
    public bool CheckState(string value)
    {
        bool set;
        if (TutorialState.TryGetValue(value, out set))
        {
            return set;
        }

        return false;
    }

    /// <summary>
    /// Anchors a label to a map tile. TileToScreen gives the tile's screen point, the offset moves
    /// it, and subtracting the group origin makes the position local to a 180-pixel band between
    /// the two profile columns. Example: with ProfileWidth 100, a tile at screen x 400 and offset
    /// (26, 0) is drawn at local x 326.
    /// </summary>
    public void WorldLabel(Point tilePos, Vector2 offset, string text, TextAlignment align, bool blink)
    {
        Rect box = new Rect(GameUI.ProfileWidth, 0, GameUI.ScreenWidth - GameUI.ProfileWidth * 2, 180);
        GameUI.BeginGroup(box);
        Vector2 pos = m_worldUI.TileToScreen(tilePos) + offset - new Vector2(box.x, box.y);
        GameUI.Label(pos.x, pos.y, text, align, blink);
        GameUI.EndGroup();
    }
    void OnGUI()
    {
        // Disabling the component stops Unity calling OnGUI on later frames; the rest of this pass
        // still draws.
        if (CheckState("TutorialDisabled"))
        {
            enabled = false;
        }

        GUI.depth = GUIDepth;
        GameUI.Setup();
  
        // One mode branch runs per pass. Inside each, the else-if chains show only the earliest
        // hint whose flag is still unset.
        if (Game.CurrentMode == GameMode.World)
        {
            // No world hints are drawn while an enabled dialog is on top or the party interaction
            // or inventory screen is open.
            if (null != UIManager.CurrentDialog)
            {
                return;
            }
            if (m_worldUI.Mode == WorldUI.UIMode.PartyObjectInteraction ||
                m_worldUI.Mode == WorldUI.UIMode.PartyInventory)
            {
                return;
            }

            // Introduction Messages
            if (!CheckState("WorldIntro"))
            {
				// ShowDialog makes the new dialog current, so the early return above skips later
				// passes until that dialog is closed.
				if (!(UIManager.CurrentDialog is AdventureDialogUI))
				{
					AdventureDialogUI inn = UIManager.ShowDialog(m_worldUI.GeneralDialog) as AdventureDialogUI;
					inn.Title = "A New World";
					inn.Text =
						"This is an unexplored Fragment of the Broken World.\n\n" +
						"Use your Heroes to Explore this Fragment, gathering strength and treasure in your search for the Crystal Heart.\n\n" +
						"Develop your town to equip your Heroes, train them and recruit new Heroes to your cause.\n\n";
	                // The WorldIntro flag is set only in the OnDone callback, so the intro is
	                // offered again until that callback runs.
	                inn.OnDone = () =>
	                {
	                    SetState("WorldIntro", true);
	                };
				}
            }
            // Enter the town
            else if (!CheckState("EnterTown"))
            {
                // Placed 40 px right of and 20 px below the town profile area's corner.
                GameUI.Label(m_worldUI.TownProfileArea.x + 40, m_worldUI.TownProfileArea.y + 20, 
                    "Enter your Town", TextAlignment.Left, true);
            }
            // Select the party
            else if (!CheckState("PartySelected"))
            {
                // Hints follow only the first party in the world's list, and only while its tile
                // is in view.
                WorldParty party = Game.World.Parties.FirstOrDefault();
                if (null != party && m_worldUI.IsTileInView(party.Position))
                {
                    WorldLabel(party.Position, new Vector2(26, 0), "Select Party", TextAlignment.Left, true);
                }
            }

            // Enter the dungeon
            if (!CheckState("DungeonEntered"))
            {
                // Separate from the chain above; shown only while a party is selected.
                if (m_worldUI.Mode == WorldUI.UIMode.PartySelected)
                {
	                WorldParty party = Game.World.Parties.FirstOrDefault();
	                if (null != party)
	                {
	                    // Targets the first DungeonWorldObject in the world's object list.
	                    DungeonWorldObject dungeon = Game.World.Objects.Find(wo => wo is DungeonWorldObject) as DungeonWorldObject;
	                    if (m_worldUI.IsTileInView(dungeon.Position))
	                    {
	                        string text = "Enter Dungeon";
	                        Vector2 offset = new Vector2(8, -20);
	                        // Example: a party already on the dungeon tile sees "Enter Dungeon" 20
	                        // px above the tile; from anywhere else the tile reads "Move Here".
	                        if (party.Position != dungeon.Position)
	                        {
	                            text = "Move Here";
	                            offset = new Vector2(8, 0);
	                        }
	                        WorldLabel(dungeon.Position, offset, text, TextAlignment.Center, true);
	                    }
	                }
                }
            }

            // End your Turn
            if (!CheckState("EndTurn"))
            {
                WorldParty party = Game.World.Parties.FirstOrDefault();
                if (null != party)
                {
					// The hint appears only after the party has spent some movement points and,
					// with a path set, cannot move again this turn. Example: 2 of 5 points left,
					// CanMoveThisTurn false and a path set, so the hint shows.
					bool cannotMove = !Game.World.CanMoveThisTurn(party) && party.Path != null;
					bool needsMove = (party.MovementPoints < party.MaxMovementPoints);
					if (needsMove && cannotMove)
					{
		                GameUI.Label(GameUI.ScreenWidth - 40, 160, "Next Turn", TextAlignment.Right, true);
					}
                }
            }
        }
        else if (Game.CurrentMode == GameMode.Town)
        {
            // Introduction Messages
            if (!CheckState("TownIntro"))
            {
				// The town branch has no early return for open dialogs, so this check stops a
				// second intro being stacked on every pass while the first is current.
				if (!(UIManager.CurrentDialog is AdventureDialogUI))
				{
					// Uses the world UI's GeneralDialog prefab, so m_worldUI must already be
					// cached when the town intro runs.
					AdventureDialogUI inn = UIManager.ShowDialog(m_worldUI.GeneralDialog) as AdventureDialogUI;
					inn.Title = "Your Town";
					inn.Text =
		                "This is your main town, which you must develop if you hope to save this Fragment.\n\n" +
		                "From this town you will recruit Heroes and build a base of operations to explore this Fragment.\n\n" +
		                "Choose your buildings carefully, once constructed buildings cannot be changed!";
	                inn.OnDone = () =>
					{
	                    SetState("TownIntro", true);
					};
				}
            }
            // Build the alchmist
            else if (!CheckState("BuildingConstructed"))
            {
                // While the town view is active, the hint marks lot 1; once the construction
                // dialog is current, the hint moves into that dialog's text area.
                if (m_townUI.enabled)
                {
                    Town town = m_townUI.Town;
                    Vector3 blockPos = town.TownType.LotPositions[1];

                    // Lot coordinates are scaled down by 10 from the right edge. Example: a lot at
                    // x 200, z 300 gives x = ScreenWidth - 180 and y = 150.
                    float x = GameUI.ScreenWidth - (160 + (blockPos.x / 10));
                    float y = 120 + (blockPos.z / 10);
                    GameUI.Label(x, y, "Build Here", TextAlignment.Center, true);
                }
                else if (UIManager.CurrentDialog is ConstructionUI)
                {
                    ConstructionUI construction = UIManager.CurrentDialog as ConstructionUI;
                    
                    // Removing the box skin's border from TextRect gives the inner text area; the
                    // label is centred 16 px above its bottom edge.
                    Rect message = GUI.skin.box.border.Remove(construction.TextRect);
                                        
                    GameUI.Label(message.x + message.width * 0.5f, message.yMax - 16, 
                        "Build an Alchemist", TextAlignment.Center, true);
                }
            }
            // Enter the guild
            else if (!CheckState("EnteredGuild"))
            {
                // Lot 0 is marked only while no dialog is open, using the same formula as the
                // build hint but 80 px higher.
                if (null == UIManager.CurrentDialog)
                {
                    Town town = m_townUI.Town;
                    Vector3 blockPos = town.TownType.LotPositions[0];
                    
                    float x = GameUI.ScreenWidth - (160 + (blockPos.x / 10));
                    float y = 120 + (blockPos.z / 10) - 80;
                    GameUI.Label(x, y, "Click to Enter Your Hall", TextAlignment.Center, true);
                }
                else if (UIManager.CurrentDialog is GuildUI)
                {
                    if (!CheckState("GuildIntro"))
                    {
                        // EnteredGuild is set before the dialog opens, so this else-if branch is
                        // skipped on later passes and the guild intro is offered only once, even
                        // if OnDone never runs.
                        SetState("EnteredGuild", true);
						if (!(UIManager.CurrentDialog is AdventureDialogUI))
						{
							AdventureDialogUI inn = UIManager.ShowDialog(m_worldUI.GeneralDialog) as AdventureDialogUI;
							inn.Title = "The Town Hall";
							inn.Text =
		                        "The Town Hall is where Heroes gather. As word of your progress spreads, more Heroes will flock to your towns.\n\n" +
		                        "Here you can recruit new Heroes and assemble parties to go forth and explore.\n\n" +
		                        "Not all Heroes are equal - so choose carefully!";
	                        inn.OnDone = () =>
	                        {
	                            SetState("GuildIntro", true);
	                        };
						}
                    }
                }
            }
        }
        else if (Game.CurrentMode == GameMode.Adventure)
        {
            // Introduction Message
            if (!CheckState("DungeonIntro"))
            {
                // The adventure intro goes through TurnManager.ShowDialog, whose callback sets the
                // flag, and is shown only when no dialog is open.
                if (null == UIManager.CurrentDialog)
                {
                    m_turnManager.ShowDialog("Dungeon Crawling",
                        "Dungeons are dangerous places.\n\n" +
                        "Destroy monsters, collect treasure and watch out for traps. Use your map to prevent from getting lost.\n\n" +
                        "Don't be afraid to return to town if you run low on supplies, and good luck!",
                        action => SetState("DungeonIntro", true)
                    );
                }
            }
            // Introduction to Multi-Party Dungeons
            else if (Dungeon.Instance.NumTowers > 1 && !CheckState("MultiPartyDungeon"))
            {
                // Reached only after DungeonIntro is set, and only in dungeons with more than one
                // tower.
                if (null == UIManager.CurrentDialog)
                {
                    m_turnManager.ShowDialog("Multi-Party Dungeons",
                        "Some dungeons require multiple parties to explore.\n\n" +
                        "You will need to work together to reach your goal, you can switch between parties using the Switch Party button.\n\n" +
                        "Beware - time does not stop when you switch, so look out for monsters!",
                        action => SetState("MultiPartyDungeon", true)
                    );
                }
            }
            // Character Died, Use Potion
            if (!CheckState("CharacterRaised") && CheckState("CharacterKilled"))
            {
                // Party hints read the active player's PartyComponent, which must be present.
                PartyComponent party = Dungeon.Instance.GetActivePlayer().GetComponent<PartyComponent>();

                bool any = false;
                foreach (Creature creature in party.Party.ActiveMembers)
                {
                    if (creature.Status != CreatureStatus.Alive)
                    {
                        any = true;

                        // Members sit two per row. Example: index 4 gives row 2 and column 0, so
                        // the label is left-aligned at BattleProfileWidth, 2.25 profile heights
                        // down; odd indexes are right-aligned on the right side.
                        int pos = party.Party.Members.IndexOf(creature);
                        int row = pos / 2;
                        int col = pos % 2;
                        float x = col == 0 ? GameUI.BattleProfileWidth : GameUI.ScreenWidth - GameUI.BattleProfileWidth;
                        float y = row * GameUI.BattleProfileHeight + GameUI.BattleProfileHeight * 0.25f;
                        TextAlignment align = col == 0 ? TextAlignment.Left : TextAlignment.Right;
                        GameUI.Label(x, y, "Use Life Potion", align, true);
                    }
                }

                // Show a generic message in battle, because of focus on action bar
                if (any && m_turnManager.Mode == TurnManager.TurnModes.Battle)
                {
                    // This second label sits 22 px right of centre and 56 px above the bottom
                    // edge.
                    GameUI.Label(GameUI.ScreenWidth * 0.5f + 22, GameUI.ScreenHeight - 56, "Use Life Potion", TextAlignment.Center, true);    
                }
            }

            // Character Low Health, Use Potion/Heal
            else if (!CheckState("CharacterHealed"))
            {
                // Runs only when the raise-potion hint above was not chosen.
                PartyComponent party = Dungeon.Instance.GetActivePlayer().GetComponent<PartyComponent>();
                foreach (Creature creature in party.Party.ActiveMembers)
                {
                    // Integer division: with MaxHP 25 the threshold is 12, so HP 11 or lower shows
                    // the hint.
                    if (creature.Stats.HP < creature.Stats.MaxHP/2)
                    {
                        int pos = party.Party.Members.IndexOf(creature);
                        int row = pos / 2;
                        int col = pos % 2;
                        float x = col == 0 ? GameUI.BattleProfileWidth : GameUI.ScreenWidth - GameUI.BattleProfileWidth;
                        float y = row * GameUI.BattleProfileHeight + + GameUI.BattleProfileHeight * 0.25f;
                        TextAlignment align = col == 0 ? TextAlignment.Left : TextAlignment.Right;
                        GameUI.Label(x, y, "Use Healing Potion or Heal", align, true);
                    }
                }
            }

            // In battle
            if (m_turnManager.Mode == TurnManager.TurnModes.Battle)
            {
                // Introduction to Attacking Rows
                if (m_battleManager.Monsters.Count > 2 && !CheckState("BattleMultiRow"))
                {
                    // Drawn with blink off, unlike the other hints.
                    GameUI.Label(GameUI.ScreenWidth * 0.5f, 166, "Defeat Front Row to Attack Rear", TextAlignment.Center, false);    

                    // The flag is set once no living monster is left in the rear row; Count() runs
                    // the query each pass.
                    IEnumerable<Creature> any =
                        from c in m_battleManager.Monsters
                            where c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Rear
                        select c;

                    if (any.Count() == 0)
                    {
                        SetState("BattleMultiRow", true);
                    }
                }

                // Needs at least two monsters and a battle waiting for the player's action.
                if (m_battleManager.Monsters.Count >= 2 &&
                    m_battleManager.Phase == BattleManager.BattlePhases.WaitForUserAction &&
                    !CheckState("BattleMultiSide"))
                {
                    Creature active = m_battleManager.CurrentCreature;

                    string message = "Targeting monster on right side";
                    // The message names the side opposite the acting creature: a creature on the
                    // Right is told it is targeting the left side.
                    if (active.BattlePosition == BattlePosition.Right)
                    {
                        message = "Targeting monster on left side";
                    }

                    GameUI.Label(GameUI.ScreenWidth * 0.5f, 152, message, TextAlignment.Center, true);

                    // If we have done all actions, we are done
                    if (CheckState("BattlePlayerActedLeft") &&
                        CheckState("BattlePlayerActedRight"))
                    {
                        SetState("BattleMultiSide", true);
                    }
                }

                // Introduction to Attack
                if (!CheckState("BattlePlayerActed") &&
                    m_battleManager.Phase == BattleManager.BattlePhases.WaitForUserAction)
                {
                    // Shown at 30% of screen width until BattlePlayerActed is set elsewhere.
                    GameUI.Label(GameUI.ScreenWidth * 0.3f, GameUI.ScreenHeight - 56, "Attack!", TextAlignment.Center, true);    
                }
            }
        }
    }
    /// <summary>
    /// Writes keys and values as two parallel lists inside a "Tutorial" element; Load pairs them
    /// back by index, which works because a Dictionary enumerates Keys and Values in the same
    /// order.
    /// </summary>
    public void Save(XmlWriter writer)
    {
        List<string> names = TutorialState.Keys.ToList();
        List<bool> values = TutorialState.Values.ToList();

        writer.WriteStartElement("Tutorial");
        writer.Write(names);
        writer.Write(values);
        writer.WriteEndElement();

    }
    public void Load(XmlReader reader)
    {
        // The dictionary is replaced, not cleared, so earlier flags are dropped whatever version
        // is loading.
        TutorialState = new Dictionary<string, bool>();
        // Saves older than version 11 read nothing and leave every flag false, so all hints play
        // again.
        if (SaveLoadXml.CurrentLoadingVersion >= 11)
        {
            reader.MoveToContent();

            reader.ReadStartElement("Tutorial");
            List<string> names = reader.Read<List<string>>();
            List<bool> values = reader.Read<List<bool>>();
            for (int current = 0; current < names.Count; current++)
            {
                // Add throws if a name repeats in the saved list.
                TutorialState.Add(names[current], values[current]);  
            }
            reader.ReadEndElement();
        }
    } 
} 
