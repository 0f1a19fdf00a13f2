/*
 * Runs the world-map screen as a Unity MonoBehaviour singleton. It scrolls and zooms the hex map
 * view, draws the control panel, town list and party profiles with immediate-mode GUI, and turns
 * clicks into selections, routes, object interactions and turn advances. Update handles scrolling,
 * the camera tour of queued view points and timed party movement steps, while OnGUI draws the
 * buttons and reads clicks. Both are steered by one UIMode whose setter clears selection and
 * multi-select state, so the order of a mode change against field writes matters. Modal dialogs
 * disable the component until their OnDone callback re-enables it, and static helpers build the
 * minimap textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WorldUI : MonoBehaviour
{
	/// <summary>
	/// Screen states checked by Update and OnGUI; assigning one through the Mode property also
	/// clears or resets selection fields.
	/// </summary>
	public enum UIMode
	{
		Default,
		ShowViewPoints,
		EventSelected,
		ResolveEvent,
		PartySelected,
		PartyObjectInteraction,
		ObjectSelected,
		DialogSelected,
		PartyInventory,
		PartyMovement,
		SinglePartyMovement,
		MulitSelect,
	}	

	/// <summary>
	/// Passed to GUI.depth each OnGUI call to order this layer against other GUI components.
	/// </summary>
	public int GUIDepth = 1;

	/// <summary>
	/// Queue of camera targets visited in order while in ShowViewPoints mode; Update appends the
	/// current view as a return point plus a null sentinel that marks the end of the tour.
	/// </summary>
	private List<ViewPoint> m_viewPoints = new List<ViewPoint>();

	//Size of time between ticks, lower is faster
	public float MovementRate = 0.5f;

	/// <summary>
	/// Width of the edge band, in GUI units, where a hovering mouse scrolls the map.
	/// </summary>
	public float ScrollBorderSize = 16f;

	private HexTileRenderer m_renderer;

	public Texture2D Background;
	public Transform GuildUI;
	public UIDialog WorldObjectUI;
	public UIDialog VictoryDialog;
	public UIDialog DefeatDialog;
	public UIDialog RecruitDialog;
	public UIDialog GeneralDialog;
	public Transform PartyInventoryUI;
	public UIDialog WorldMapDialog;
	public UIDialog WizardSelectDialog;
	public int DungeonLevelDistance = 6;
	public int DungeonLevelNoise = 4;

    /// <summary>
    /// Current zoom factor; each frame UpdateInput eases it from m_prevMagnification toward
    /// m_nextMagnification and copies it to the renderer.
    /// </summary>
    public float Magnification = 1f;
	/// <summary>
	/// Scroll speed in world units per second at magnification 1; UpdateInput divides it by
	/// Magnification, so at 2x zoom the map moves 64 units per second.
	/// </summary>
	public int ScrollRate = 128;
	/// <summary>
	/// Fraction of the remaining distance per second that the view covers while gliding between
	/// view points.
	/// </summary>
	public float ViewScrollRate = 0.5f;
	/// <summary>
	/// Camera centre in world coordinates; UpdateInput copies it to the renderer truncated to whole
	/// units.
	/// </summary>
	public Vector2 View;

	/// <summary>
	/// Index into Game.World.Towns of the first entry in the scrollable town list; unowned towns
	/// still count toward it.
	/// </summary>
	private int m_firstTownIndex = 0;

	public Vector2 PartyProfilePosition;
	public Rect TownProfileArea;
	public Rect ControlPanelArea;
	/// <summary>
	/// Screen area where clicks and hovers are read as map tiles; clicks outside it are left to the
	/// panels.
	/// </summary>
	public Rect WorldTileArea;
	public int DebugLoadSave;

	public static WorldUI Instance {
		get;
		private set;
	}

	private UIMode m_uiMode = UIMode.Default;
	/// <summary>
	/// Mode to go back to when a view point tour ends.
	/// </summary>
	private UIMode m_preViewMode;

	public UIMode Mode {
		get { return m_uiMode; }
		private set {
			// The field is written first so the checks below see the new mode.
			m_uiMode = value;

			if(m_uiMode == UIMode.PartySelected) {
				TutorialManager.SetState("PartySelected", true);
			}

			// Returning to Default drops both the party and the object selection.
			if (m_uiMode == UIMode.Default) {
				m_selectedParty = null;
				m_selectedObject = null;
			}

			// Any mode other than MulitSelect throws away the pop-up's entity list, icons and
			// anchor party, so callers must copy m_multiselectedParty to a local before changing
			// mode.
			if(m_uiMode != UIMode.MulitSelect) {
				m_multiselectedIcons = null;
				m_multiselectedParty = null;
				m_multiselectedEntities = null;
			}
		}
	}

	public void PartyDestroyed()
	{
		// Ends the interaction still open on the selected object before the UI goes back to
		// Default.
		m_selectedObject.EndInteraction();
		Mode = UIMode.Default;
	}

	/// <summary>
	/// When true, the next time timed movement finds no party left to move, the game autosaves and
	/// advances the turn.
	/// </summary>
	private bool m_autoNextTurn = false;

	public WorldParty SelectedParty {
		get { return m_selectedParty; }
	}

	public WorldObject SelectedObject {
		get { return m_selectedObject; }
	}

	private WorldParty m_selectedParty = null;
	/// <summary>
	/// Seconds gathered toward the next movement step; a step runs each time it passes
	/// MovementRate.
	/// </summary>
	private float m_movementTimer = 0f;

	private WorldObject m_selectedObject = null;

	//Multiple selected entities at a point
	private Point m_multiselectedTile;
	/// <summary>
	/// Party the multi-select pop-up was opened from; it gets the "Move Here" or "View Party" icon.
	/// </summary>
	private WorldParty m_multiselectedParty;
	/// <summary>
	/// Entities shown in the pop-up, in display order; m_multiselectedIcons holds the matching
	/// buttons at the same indices.
	/// </summary>
	private List<WorldEntity> m_multiselectedEntities;
	/// <summary>
	/// Built lazily on the first OnGUI pass in MulitSelect mode and reset to null by the Mode
	/// setter on leaving that mode.
	/// </summary>
	private List<ButtonInfo> m_multiselectedIcons;

    private float m_nextMagnification = 1f;
    private float m_prevMagnification = 1f;
    /// <summary>
    /// Seconds since the zoom change began; the Lerp in UpdateInput is complete once it reaches 1.
    /// </summary>
    private float m_zoomTimer = 0f;

	private ButtonInfo m_helpButton;
	private ButtonInfo m_questLogButton;
	private ButtonInfo m_menuButton;
	private ButtonInfo m_moveButton;
	private ButtonInfo m_endTurnButton;
	private ButtonInfo m_miniMapButton;
	
	/// <summary>
	/// One button per town, at the same index as Game.World.Towns, so OnGUI can look a town's
	/// button up by its loop index.
	/// </summary>
	private List<ButtonInfo> m_townButtons;
    public AudioClip[] Music;

	void Awake()
	{
		// Keeps a single Instance: a second copy destroys its own GameObject and leaves the first
		// registered.
		if(Instance != null)
			Destroy(gameObject);
		else 
			Instance = this;
		
		GameObject worldRenderer = GameObject.Find("World Renderer");
		HexTileRenderer[] renderers = worldRenderer.GetComponents<HexTileRenderer>();
		// Uses the first HexTileRenderer on the "World Renderer" object for all tile and screen
		// conversions.
		m_renderer = renderers[0];

		m_helpButton = GameUI.CreateButtonInfo("Encyclopedia", IconTypes.Help, KeyCommand.ShowHelp);
		m_questLogButton = GameUI.CreateButtonInfo("Quest Log", IconTypes.Map, KeyCommand.QuestLog);
		m_miniMapButton = GameUI.CreateButtonInfo("View World", IconTypes.World, KeyCommand.ShowMap);
		m_menuButton = GameUI.CreateButtonInfo("Settings", IconTypes.Settings, KeyCommand.Settings);
		m_moveButton = GameUI.CreateButtonInfo("Move Heroes", IconTypes.Move, KeyCommand.MovePlayers);
		m_endTurnButton = GameUI.CreateButtonInfo("End Turn", IconTypes.Hourglass, KeyCommand.EndTurn);
	}

	void Start() {
		Mode = UIMode.Default;
		m_autoNextTurn = false;
        Magnification = 1f;
        this.m_nextMagnification = this.Magnification;
        this.m_prevMagnification = this.Magnification;
        this.m_zoomTimer = 0.0f;
		// Centres the camera on the first town, so the world must contain at least one town when
		// this runs.
		Point firstPosition = Game.World.Towns.First().Position;
		View = m_renderer.TileToWorld(firstPosition.X, firstPosition.Y);
		m_renderer.View = View;
		m_renderer.Magnification = Magnification;

		// Starts with the first party selected if any exist; on a new game none exist yet and
		// SetupInitialParty adds one later.
		WorldParty firstParty = Game.World.Parties.FirstOrDefault();
		if(firstParty != null)
		{
			m_selectedParty = firstParty;
			Mode = UIMode.PartySelected;
		}
		
		SetTownButtons();

		// A turn of -1 marks a world that has not started, so it is moved to turn 0 and the
		// starting heroes are recruited exactly once.
		if(Game.World.Turn == -1)
		{
			Game.World.Turn = 0;
			SetupInitialParty();
		}
	}

	private void ShowDemoLimits()
	{
		int maxLevel = GameObject.Find("AdventureManager").GetComponent<TurnManager>().MaxDemoLevel;

		// Fills the general dialog with the demo notice and a level cap read from the TurnManager;
		// a "Buy" choice opens the store page.
		AdventureDialogUI dialog = UIManager.ShowDialog(GeneralDialog) as AdventureDialogUI;
		dialog.Title = "Heroes of a Broken Land Demo";
		dialog.Text = "Welcome to the Demo version of Heroes of a Broken Land." 
			+ "\n\nThis is the complete game, with one major exception: your heroes will be limited to Level " + maxLevel.ToString() + "" +
			"\n\n\nPurchase the full game by clicking on the Buy icon.\n\n";
		dialog.Buttons = new ButtonInfo[] { GameUI.CreateButtonInfo("Buy", "Buy the Full Game", IconTypes.Buy), GameUI.OkButton };
		dialog.OnChoice = delegate(string choice) {
			if (choice == "Buy") {
				Application.OpenURL("http://store.example/heroes-of-a-broken-land?demo=1");
			}
		};
	}

	private void SetupInitialParty()
	{
		// Starting stock: three each of three consumables, added to the shared Game.Inventory
		// before any hero exists.
		Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Healing Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Magic Vial"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));
		Game.Inventory.Add(ItemGenerator.GenerateItem("Life Potion"));

		// Disabled so Update and OnGUI pause while the recruit dialogs are open; the OnDone of the
		// partyOrder 3 dialog enables it again.
		enabled = false;
		
		Party playerParty = new Party(6);
		Point startPos = Game.World.Towns.First().Position;
		// The new party is placed one tile east of the first town.
		startPos.X++;

		// A single counter object shared by all four dialog callbacks, so the eight rerolls are a
		// pool for the whole recruitment, not eight per hero.
		CharacterReroll rolls = new CharacterReroll();
		ButtonInfo rerollButton = GameUI.CreateButtonInfo("Reroll", IconTypes.Dice);

		for (int i = 0; i < 4; ++i)
		{			
			// Dialogs are opened for slots 3, 2, 1, 0 in that order; partyOrder and index are
			// fresh locals each pass, so every closure keeps its own slot.
			int partyOrder = 3 - i;
			int index = 3 - i;

			PlayerRecruitUI dialog = UIManager.ShowDialog(RecruitDialog) as PlayerRecruitUI;
			dialog.BaseCharacter = Character.CreatePlayer(ClassManager.Instance.BlankClass, 1);
			dialog.Cost = new TownResources();
			dialog.CanRefuse = false;
			dialog.SelectedCharacterIndex = index;
			dialog.OnDone = delegate()
			{
				dialog.SelectedCharacter.SetStartingEquipment();

				playerParty.AddToParty(dialog.SelectedCharacter, partyOrder);

				// Only the slot 3 callback builds the world party at startPos and re-enables the
				// UI; the other slots only add their hero to playerParty.
				if(partyOrder == 3)
				{
					Game.World.AssembleParty(playerParty, startPos);
					enabled = true;
				}
			};
			dialog.OnGuiCallback = delegate(PlayerRecruitUI d) {
				// Places the reroll button below the dialog, four button widths plus spacing in
				// from its right edge.
				float x = (d.DialogArea.xMax - (GameUI.ButtonSpacing + GameUI.ButtonWidth) * 4f);
				float y = d.DialogArea.yMax + GameUI.ButtonSpacing + 2f;
				if (GameUI.Button(x, y, rerollButton, rolls.numRolls > 0)) {
					rolls.numRolls--;
					// One roll is applied to the base character and to every class choice, so all
					// options shown share the same attributes.
					CreatureAttributes attributes = Character.RollAttributes();
					d.BaseCharacter.BaseAttributes = attributes;
					d.BaseCharacter.UpdateStats();
					foreach (Character character in d.CharacterChoices) {
						character.BaseAttributes = attributes;
						character.UpdateStats();
					}
				}

				if(rolls.numRolls > 0) {
					GameUI.Label(x + GameUI.ButtonWidth * 0.5f, y + GameUI.ButtonHeight - 1f, rolls.numRolls + " re-rolls left", TextAlignment.Center);
				}
			};
		}

		// The intro text dialog is opened after the four recruit dialogs have been created.
		ShowDialog("A World To Explore", "You arrive at an island adrift in the endless void. One of countless Fragments of the Old World, all that remains of that shattered land. It is your duty to heal these Fragments.\n\nExplore the land and recover the Crystal Heart, only then can you heal this Fragment.\n\nYou have gathered 4 Heroes to begin your quest.\n");
	}


	/// <summary>
	/// Reference type so the lambdas above can decrement a shared count; the starting value is the
	/// total number of rerolls.
	/// </summary>
	private class CharacterReroll {
		public int numRolls = 8;
	}

	private void GameModeChanged()
	{
		if(Game.CurrentMode == GameMode.World)
		{
            // Turn 0 always plays the first clip; later turns take the clip FromArray returns from
            // Music.
            AudioClip clip = this.Music[0];
            if (Game.World.Turn > 0)
            {
                clip = this.Music.FromArray();
            }
            

            FlowController.Instance.PlayMusic(clip);
		}
	}

	private void SetTownButtons()
	{
		// Rebuilt from scratch, so calling it again after a load keeps button indices in line with
		// the current town list.
		m_townButtons = new List<ButtonInfo>();
		foreach (Town town in Game.World.Towns) {
            AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
			// Uses the first frame of the town's icon animation, picked by its type and icon
			// index.
			TextureAnimationEntry entry = atlas.Animations[town.Type.IconAnimations[town.Icon]];
			m_townButtons.Add(GameUI.CreateButtonInfo(string.Empty, town.Name, m_renderer.TileSet, entry.Frames[0], KeyCommand.None));
		}
	}

	private void GameLoaded()
	{
		// After loading, the selection is dropped, the view goes to the first town if it is
		// off-screen, and the town buttons are rebuilt for the loaded towns.
		Mode = UIMode.Default;
		SetViewFocus(Game.World.Towns.First().Position);
		SetTownButtons();
	}

	public void ShowDialog(string title, string text) {
		AdventureDialogUI dialog = UIManager.ShowDialog(GeneralDialog) as AdventureDialogUI;
		dialog.Title = title;
		dialog.Text = text;
	}

	public void LoadDungeon(List<WorldParty> parties, int activeParty, DungeonWorldObject wo)
	{
		// Selection and mode are set before EnterDungeon so the interaction mode is already active
		// while the dungeon runs.
		m_selectedObject = wo;
		m_selectedParty = Game.World.Parties[activeParty];
		Mode = UIMode.PartyObjectInteraction;
		wo.EnterDungeon(parties, activeParty);
	}

	public bool WorldGenTest;
	
	void Update()
	{
		// Test switch: each frame starts a new game with a random world id instead of running the
		// UI.
		if (WorldGenTest) {
			FlowController.Instance.WorldSettings = new GameWorldSettings() {
				Id = MyRandom.Range(0, int.MaxValue),
				WorldSize = GameWorldSize.Normal
			};
			FlowController.Instance.StartGame();
			return;
		}

		UpdateInput();

		// Camera tour: glides toward m_viewPoints[0], logs that point's message once, and drops
		// the point when close enough.
		if(Mode == UIMode.ShowViewPoints)
		{
			//Hack so that the view goes back to where it was
			if(m_viewPoints.Count > 0)
			{
				// On the first tour frame, appends the current view as a return point and a null
				// sentinel, so the camera ends where it began.
				if(m_viewPoints.Last() != null)
				{
					m_viewPoints.Add(new ViewPoint() { Position = View } );
					m_viewPoints.Add(null);
				}

				if(m_viewPoints[0].Message != null)
				{
					MessageLog.AddMessage(m_viewPoints[0].Message);
					m_viewPoints[0].Message = null;
				}
				// Exponential ease: at 60 fps with ViewScrollRate 0.5 the view closes about 0.8%
				// of the remaining gap each frame.
				View = Vector2.Lerp(View, m_viewPoints[0].Position, Time.deltaTime * ViewScrollRate);
				m_renderer.View = View;

                
				float dist = (m_viewPoints[0].Position - View).sqrMagnitude;
				// A squared distance under 0.1 (about 0.32 units) snaps the view onto the point
				// and moves to the next one.
				if(dist < 0.1f)
				{
					View = m_viewPoints[0].Position;
					m_viewPoints.RemoveAt(0);
				}

				// Reaching the sentinel empties the queue; on the next frame the else branch
				// restores the earlier mode.
				if(m_viewPoints[0] == null) {
					m_viewPoints.Clear();
				}
			}
			else
			{
				Mode = m_preViewMode;
				// If the saved mode was itself ShowViewPoints (AddViewPoint called during a tour),
				// Default is used instead so the UI cannot stay in the tour.
				if(Mode == UIMode.ShowViewPoints)
				{
					Mode = UIMode.Default;
				}
			}			
		}

		if(Mode == UIMode.PartyMovement || Mode == UIMode.SinglePartyMovement)
		{
			// Fixed-rate stepping: subtracting MovementRate keeps any overshoot, so with 0.5 a
			// step runs every half second on average whatever the frame rate.
			m_movementTimer += Time.deltaTime;
			if(m_movementTimer > MovementRate) 
			{
				m_movementTimer -= MovementRate;
				bool hasMoved = false;

				if(Mode == UIMode.SinglePartyMovement)
				{
					if(m_selectedParty != null) {
						// Single mode moves only the selected party one step; PartyMovement moves
						// all parties. Each returns false when nothing moved.
						hasMoved = Game.World.MoveParty(m_selectedParty);
					}
				}
				else
				{
					hasMoved = Game.World.MoveParties(); 
				}

				if(SelectedParty != null)
				{
					// The camera follows the selected party each step.
					SetView(SelectedParty.Position);
				}
				
				// Movement has finished: the UI leaves the movement mode, then looks for parties
				// that have arrived and must interact.
				if(hasMoved == false)
				{
					//If we were moving single party, then reset to party selected mode
					if(m_selectedParty != null)
					{
						// Does not override a tour that movement events may have queued.
						if(Mode != UIMode.ShowViewPoints)
						{
							Mode = UIMode.PartySelected;
						}
					}
					else
					{
						Mode = UIMode.Default;
					}	 			

					foreach(WorldParty wp in Game.World.Parties)
					{
						//Party moved here, but may need to interaction
						if(wp.Path == null)
						{
							WorldObject wo = Game.World.FindObject(wp.Position);
							if(wo != null && wo.AutoInteraction(wp) && wo.WantInteraction(wp))
							{
								SetViewFocus(wp.Position);
								m_selectedParty = wp;
								m_selectedObject = wo;
								Mode = UIMode.PartyObjectInteraction;
								wo.BeginInteraction(SelectedParty);
								m_autoNextTurn = false;
								return;
							}
						}
					}

					// End Turn: once every party has finished moving and no interaction stopped
					// it, stats are written, the game autosaves, the turn advances and the camera
					// tour shows the turn's view points.
					if(m_autoNextTurn)
					{
						Game.UniverseStats.Write();
						SaveLoadXml.AutoSaveGame(FlowController.Instance.SaveSlot);
						Game.World.NextTurn();
						m_autoNextTurn = false;
						// Saves the current mode unless a tour is already pending, so that tour
						// returns to a real mode.
						if(Mode != UIMode.ShowViewPoints)
						{
							m_preViewMode = Mode;
						}
						Mode = UIMode.ShowViewPoints;
					}
				}
			}
		}
	}

	public void AddViewPoint(Point focus)
	{
		AddViewPoint(focus, null);
	}

	public void AddViewPoint(Point focus, string msg)
	{
		// Queues a camera stop at the tile, with an optional message logged on arrival, and
		// switches to ShowViewPoints.
		Vector2 pos = m_renderer.TileToWorld(focus);	
		m_viewPoints.Add(new ViewPoint() { Position = pos, Message = msg });
		m_preViewMode = Mode;
		Mode = UIMode.ShowViewPoints;
	}

    /// <summary>
    /// Thin wrapper so other scripts can reach the renderer's coordinate conversion.
    /// </summary>
    public Vector2 WorldToTile(Vector2 pos) {
        Vector2 pos2 = m_renderer.WorldToTile(pos);
        return pos2;
    }

    public Vector2 TileToScreen(Point tile)
    {
        Vector2 pos = m_renderer.TileToScreen(tile);
        return pos;
    }

	public bool IsTileInView(Point focus)
	{
		Vector2 pos = m_renderer.TileToWorld(focus);	
		return IsInView(pos);
	}

	public bool IsInView(Vector2 point)
	{
		// Visible world rectangle: the screen size divided by Magnification, centred on View; a
		// 640x480 screen at 2x covers 320x240 world units.
		Rect r = new Rect(View.x - Screen.width * 0.5f / Magnification, View.y - Screen.height * 0.5f / Magnification, Screen.width / Magnification, Screen.height / Magnification);
		return r.Contains(point);
	}

	public void SetView(Point focus)
	{
		// Always recentres on the tile, unlike SetViewFocus, which moves only when the tile is
		// off-screen.
		Vector2 pos = m_renderer.TileToWorld(focus);
		View = pos;
		m_renderer.View = View;
	}

	private void SetViewFocus(Point focus)
	{
		Vector2 pos = m_renderer.TileToWorld(focus);
		if(IsInView(pos) == false)
		{
			View = pos;
			m_renderer.View = View;			
		}
	}

	private void UpdateInput()
	{
		// Map scrolling is allowed only when no dialog, movement or tour is active.
		if(Mode == UIMode.Default || Mode == UIMode.PartySelected)
		{
			bool moveLeft = GameUI.KeyPressedUpdate(KeyCommand.ScrollMapLeft);
			bool moveRight = GameUI.KeyPressedUpdate(KeyCommand.ScrollMapRight);
			bool moveDown = GameUI.KeyPressedUpdate(KeyCommand.ScrollMapDown);
			bool moveUp = GameUI.KeyPressedUpdate(KeyCommand.ScrollMapUp);

            // Edge scrolling works only while the real cursor is inside the window;
            // GameUI.MousePosition is compared against a 320 by 240 GUI space for the right and
            // bottom edges.
            Rect frame = new Rect(0, 0, Screen.width, Screen.height);
			if (frame.Contains( Input.mousePosition )) {
				if (GameUI.MousePosition.x < ScrollBorderSize) {
					if(Input.mousePosition.x >= 0.0f) {
                        moveLeft = true;
                    }
				}
				if (GameUI.MousePosition.x > 320f-ScrollBorderSize) {
					if(Input.mousePosition.x < Screen.width) {
                        moveRight = true;
                    }
				}
				if (GameUI.MousePosition.y < ScrollBorderSize) {
					if(Input.mousePosition.y >= 0.0f) {
                        moveUp = true;
                    }
				}
				if (GameUI.MousePosition.y > 240f-ScrollBorderSize) {
					if(Input.mousePosition.y < Screen.height) {
                        moveDown = true;
                    }
				}
			}

			// Dividing by zoom keeps the on-screen scroll speed the same at any magnification.
			float r = ScrollRate / Magnification;
			if (moveUp) {
				View.y -= Time.deltaTime * r;
			}
			if (moveDown) {
				View.y += Time.deltaTime * r;
			}
			if (moveRight) {
				View.x += Time.deltaTime * r;
			}
			if (moveLeft) {
				View.x -= Time.deltaTime * r;
			}
		}
        // The zoom timer is never reset here; once it passes 1, Magnification is pinned to the
        // target and the start value catches up, so later frames hold steady.
        m_zoomTimer += Time.deltaTime;
        Magnification = Mathf.Lerp(this.m_prevMagnification, this.m_nextMagnification, this.m_zoomTimer);
        if (this.m_zoomTimer >= 1.0f)
        {
            Magnification = m_nextMagnification;
            this.m_prevMagnification = Magnification;
        }
        // The renderer gets whole-unit positions, while View keeps the fractional part for smooth
        // scrolling.
        m_renderer.View.x = (int) View.x;
        m_renderer.View.y = (int) View.y;
		m_renderer.Magnification = Magnification;
    }

	private void AutoMove()
	{
		Mode = UIMode.PartyMovement;
		// Primes the timer to 80% of the interval so the first step comes after only a fifth of
		// MovementRate.
		m_movementTimer = MovementRate * 0.8f;
		m_autoNextTurn = false;
	}

	private void BeginNextTurn()
	{
		Mode = UIMode.PartyMovement;
		m_movementTimer = MovementRate * 0.8f;
		// Same as AutoMove, but the turn advances once movement ends.
		m_autoNextTurn = true;
	}

	private List<WorldEntity> SelectAllEntities(Point pos)
	{
		List<WorldEntity> entities = new List<WorldEntity>();

		// Hidden tiles give an empty list, so nothing under the fog can be selected or shown in a
		// tooltip.
		if(Game.World.IsTileVisible(pos) == false) {
			return entities;
		}

		// Parties come first in the list, then objects, each in world list order.
		List<WorldParty> parties = Game.World.Parties.FindAll(wp => wp.Position == pos);
		List<WorldObject> objects = Game.World.Objects.FindAll(wo => wo.Position == pos);
		foreach (WorldParty p in parties)
		{
			entities.Add(p);
		}
		foreach (WorldObject o in objects) {
			entities.Add(o);
		}

		return entities;
	}

	/// <summary>
	/// Handles a left click in Default mode; returns true only when the party already selected is
	/// clicked again, and OnGUI ignores the result.
	/// </summary>
	private bool SelectEntities(Point pos) {
		if (Game.World.IsTileVisible(pos) == false) {
			return false;
		}
		List<WorldEntity> entities = SelectAllEntities (pos);
		if (entities.Count == 0) {
			Mode = UIMode.Default;
		}
		else {
			int numParties = 0;
			int numTowns = 0;
			int numObjects = 0;
			foreach (WorldEntity entity in entities) {
				// Town is tested before WorldObject because a town is also a WorldObject; this way
				// it counts only as a town.
				if (entity is WorldParty) {
					numParties++;
				}
				else if (entity is Town) {
					numTowns++;
				}
				else if (entity is WorldObject) {
					numObjects++;
				}
			}
			
			// Two or more parties or towns on one tile (for example a party standing in a town)
			// open the choice pop-up, with town proxies left out.
			if (numParties + numTowns > 1) {
				Mode = UIMode.MulitSelect;
				// Safe to assign after setting the mode, because the setter only clears these
				// fields for non-multi-select modes.
				m_multiselectedTile = pos;
                m_multiselectedEntities = entities.Where(e => (e is WorldParty || e is Town || e is WorldObject) && (e is TownProxy == false)).ToList();
				return false;
			}
			else if (numParties > 0) {
				Mode = UIMode.PartySelected;
				WorldParty party = entities.First(e => e is WorldParty) as WorldParty;
				bool selectedAgain = party == m_selectedParty;

				m_selectedParty = party;
				return selectedAgain;
			}
			else if (numTowns > 0) {
				// Takes the first WorldObject on the tile and opens it without a party only if it
				// accepts a null party.
				WorldObject o = entities.First(e => e is WorldObject) as WorldObject;
				if (o.WantInteraction (null)) {
					Mode = UIMode.ObjectSelected;
					m_selectedObject = o;
					o.BeginInteraction (null);
					return false;
				}
			}
		}

		return false;
	}

	void OnGUI()
	{
        // fog
        RenderSettings.fog = false;

		GameUI.Setup();
		GUI.depth = GUIDepth;

		//Save Load functionality

		if (GameUI.KeyPressed (KeyCommand.Save)) {
			SaveLoadXml.SaveGame(FlowController.Instance.SaveSlot);
			MessageLog.AddMessage("Game Saved");
		}
		else if (GameUI.KeyPressed (KeyCommand.Load)) {
			SaveLoadXml.LoadGame(FlowController.Instance.SaveSlot);
			MessageLog.AddMessage("Game Loaded");
		}

		// Turns start at 0, so the label shows day 1 on turn 0.
		GameUI.Label(160f, 1f, "Day " + (Game.World.Turn + 1), TextAlignment.Center);
		GameUI.ShowWorldResources();

        Point mousePosTile = m_renderer.ScreenToTilePoint(GameUI.MousePosition);

		// End Turn is allowed only when no world event is still in progress.
		bool canNextTurn = Game.World.Events.Find(delegate(WorldNotification wn) {
			return wn.State == WorldNotificationState.InProgress;
		}) == null;

		bool canMove = Game.World.Parties.Find(delegate(WorldParty wp) {
			return Game.World.CanMoveThisTurn(wp);
		}) != null;

		// Both buttons are disabled while parties are moving or the camera is touring.
		if(Mode == UIMode.PartyMovement || Mode == UIMode.ShowViewPoints)
		{
			canNextTurn = false;
			canMove = false;
		}

		GameUI.ButtonOptions nextTurnMode = GameUI.ButtonOptions.Disabled;
		if (canNextTurn) {
			// The button pulses when no party can move, hinting that ending the turn is the only
			// action left.
			if(canMove == false)
				nextTurnMode = GameUI.ButtonOptions.Pulse;
			else
				nextTurnMode = GameUI.ButtonOptions.Normal;
		}

		float buttonX = ControlPanelArea.x;
		// Control buttons are stacked upward from the bottom of ControlPanelArea, with extra
		// spacing between groups.
		float buttonY = ControlPanelArea.yMax-GameUI.ButtonHeight;
		// Each button returns at once after acting, so no later widget reads the same click.
		if (GameUI.Button(buttonX, buttonY, m_endTurnButton, nextTurnMode)) {
			BeginNextTurn();
			return;
		}
		buttonY -= GameUI.ButtonHeight;

		if (GameUI.Button(buttonX, buttonY, m_moveButton, (canMove == false ? GameUI.ButtonOptions.Disabled : GameUI.ButtonOptions.Normal))) {
			AutoMove();
			return;
		}
		buttonY -= GameUI.ButtonHeight + GameUI.ButtonSpacing;

		if(GameUI.Button(buttonX, buttonY, m_questLogButton))
		{
			// The component stays disabled while the modal dialog is open and is re-enabled by its
			// OnDone callback.
			enabled = false;
			UIDialog dialog = UIManager.ShowDialog(UIManager.Instance.QuestMenu);
			dialog.OnDone = delegate() {
				enabled = true;
			};
			return;
		}
		buttonY -= GameUI.ButtonHeight;

		if (GameUI.Button(buttonX, buttonY, m_miniMapButton)) {
			enabled = false;
			UIDialog dialog = UIManager.ShowDialog(WorldMapDialog);
			dialog.OnDone = delegate() {
				enabled = true;
			};
			return;
		}
		buttonY -= GameUI.ButtonHeight + GameUI.ButtonSpacing;

		if(GameUI.Button(buttonX, buttonY, m_helpButton))
		{
			enabled = false;
			UIDialog dialog = UIManager.ShowDialog(UIManager.Instance.HelpMenu);
			dialog.OnDone = delegate() {
				enabled = true;
			};
			return;
		}
		buttonY -= GameUI.ButtonHeight + GameUI.ButtonSpacing;

		if (GameUI.Button(buttonX, buttonY, m_menuButton)) {
			enabled = false;
            GameMenuUI dialog = UIManager.ShowDialog(UIManager.Instance.GameMenu) as GameMenuUI;
			dialog.SaveLoadEnabled = true;
            dialog.OnLoad = delegate {
                // After a load from the menu, the stale selection is cleared by going to Default.
                this.Mode = UIMode.Default;
            };
			dialog.OnDone = delegate() {
				enabled = true;
			};
			return;
		}
		buttonY -= GameUI.ButtonHeight + GameUI.ButtonSpacing;

		//Town Buttons
		float profileX = TownProfileArea.x;
		float profileY = TownProfileArea.y;

		// The scroll-up arrow appears only once the list has been scrolled down at least one
		// entry.
		if(m_firstTownIndex > 0)
		{
			if(GameUI.Button(profileX, profileY, GameUI.ScrollUpButton)) {
				--m_firstTownIndex;
			}
		}
		profileY += GameUI.ButtonHeight * 0.5f + GameUI.ButtonSpacing;

		int townCount = Game.World.Towns.Count();

		for(int i = m_firstTownIndex; i < townCount; ++i)
		{
			Town town = Game.World.Towns[i];
			// Unowned towns are skipped but keep their index, so m_townButtons[i] still matches
			// town i.
			if(town.Owned == false) continue;

			Rect townButton = new Rect(profileX, profileY, GameUI.ButtonWidth, GameUI.ButtonHeight);
			// A right-click on a town only recentres the view; a left-click also opens the town
			// when it accepts a party-less interaction.
			if(townButton.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(1))
			{
				SetView(town.Position);
				return;
			}
			else if(GameUI.Button(townButton, m_townButtons[i], GameUI.ButtonOptions.Normal))
			{
				SetView(town.Position);
				if(town.WantInteraction(null)) {
					Mode = UIMode.ObjectSelected;
					m_selectedObject = town;
					town.BeginInteraction(null);
					return;
				}
			}
			profileY += GameUI.ButtonHeight + GameUI.ButtonSpacing;
			// When the next button would pass the bottom of TownProfileArea, a scroll-down arrow
			// takes its place if later towns exist, and the list stops there.
			if(profileY + GameUI.ButtonHeight > TownProfileArea.yMax)
			{
				if(i < townCount-1)
				{
					if(GameUI.Button(profileX, profileY, GameUI.ScrollDownButton))
					{
						m_firstTownIndex++;
					}
				}
				break;
			}
		}


		profileX = PartyProfilePosition.x;
		profileY = PartyProfilePosition.y;
		
		foreach(WorldParty party in Game.World.Parties)
		{
			Rect profileRect = new Rect(profileX, profileY, GameUI.ProfileWidth, GameUI.ProfileHeight);
			// A right-click on a profile moves the camera to that party without selecting it.
			if (profileRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(1)) {
				View = m_renderer.TileToWorld (party.Position);
				return;
			}
			else {
				bool pressed = false;
				if (Event.current.isKey && Char.IsDigit(Event.current.character)) {
					// Digit keys select parties by list position: '1' gives 0 and '9' gives 8,
					// while '0' gives -1 and matches no party.
					int numVal = Event.current.character - '1';
					if (numVal == Game.World.Parties.IndexOf(party)) {
						pressed = true;
						Event.current.Use();
					}
				}

				GameUI.ProfileButtonMode pmode = GameUI.ProfileButtonMode.Normal;
				// Parties other than the selected one are drawn darkened.
				if(party != SelectedParty) {
					pmode = GameUI.ProfileButtonMode.NormalDark;
				}

                if (GameUI.DrawProfile((party.Party.Leader as Character), profileX, profileY, pmode 
                                       | GameUI.ProfileButtonMode.NoText, true, party.BackgroundImage) || pressed)
				{
					SetView(party.Position);
					// Clicking the party that is already selected opens its inventory HUD and
					// disables the map UI until the HUD's OnDone destroys it.
					if(party == SelectedParty) {
						Mode = UIMode.PartyInventory;
						enabled = false;
						Transform partyInventory = UnityEngine.Object.Instantiate(PartyInventoryUI) as Transform;
						partyInventory.GetComponent<PlayerHud>().Party = SelectedParty.Party;
						partyInventory.GetComponent<PlayerHud>().Mode = PlayerHudMode.SelectPlayer;

						// Marks the first active member as active so the HUD opens with a hero
						// chosen.
						SelectedParty.Party.ActiveMembers.First().Active = true;

						partyInventory.GetComponent<PlayerHud>().OnDone = delegate() {
							enabled = true;
							Mode = WorldUI.UIMode.PartySelected;
							UnityEngine.Object.Destroy(partyInventory.gameObject);
						};
						return;
					}
					else {
						Mode = UIMode.PartySelected;
						m_selectedParty = party;
						return;
					}
				}
			}
			// Shows the party's remaining movement points in the profile's bottom-right corner.
			GameUI.Label(profileX + GameUI.ProfileWidth - 1, profileY + GameUI.ProfileHeight - 12f, party.MovementPoints.ToString(), TextAlignment.Right);
            profileX += GameUI.ProfileWidth + GameUI.ButtonSpacing;
        }

        if (Mode == UIMode.Default)
        {
            // In Default mode a left click selects what is on a visible tile; a right click
            // centres the camera on that tile.
            if(WorldTileArea.Contains(GameUI.MousePosition) && Game.World.IsTileVisible((mousePosTile)) && GameUI.GetMouseButtonUp(0))
			{
				SelectEntities(mousePosTile);
			}
            else if (WorldTileArea.Contains(GameUI.MousePosition) && Game.World.IsTileVisible((mousePosTile)) && GameUI.GetMouseButtonUp(1))
            {
                this.View = m_renderer.TileCenterToWorld(mousePosTile);
            }
        }
		else if(Mode == UIMode.MulitSelect) {
			// Icons are built once per pop-up, in the same order as m_multiselectedEntities.
			if(m_multiselectedIcons == null) {
				m_multiselectedIcons = new List<ButtonInfo>();

				foreach(WorldEntity entity in m_multiselectedEntities) {
					ButtonInfo icon = null;
					if(entity is WorldParty) {
						WorldParty wp = entity as WorldParty;

						// The anchor party gets a "Move Here" icon when it is not on the clicked
						// tile, otherwise its own sprite.
						if(m_multiselectedParty == wp && m_multiselectedParty.Position != m_multiselectedTile) {
							icon = GameUI.CreateButtonInfo(string.Empty, "Move Here", IconTypes.Move);
						}
						else {
							AnimatedTextureAtlas atlas = (AnimatedTextureAtlas)m_renderer.TileSet;
							TextureAtlasEntry entry = wp.Icon;
							// A party on water is drawn with its boat sprite.
							if (Game.World.Terrain[wp.Position] == (byte)TerrainType.Water) {
								entry = wp.BoatIcon;
							}
							int entryIndex = Array.IndexOf(atlas.Entries, entry);
							string description = "Select Party";
							if (m_multiselectedParty == wp) {
								description = "View Party";
							}
							icon = GameUI.CreateButtonInfo(string.Empty, description, atlas, entryIndex, KeyCommand.None);
						}
					}
					else {
						WorldObject wo = entity as WorldObject;

						AnimatedTextureAtlas atlas = (AnimatedTextureAtlas)m_renderer.TileSet;
						int animIndex = wo.Type.IconAnimations[wo.Icon];
						TextureAnimationEntry entry = atlas.Animations[animIndex];
						icon = GameUI.CreateButtonInfo(string.Empty, wo.Name, atlas, entry.Frames[0], KeyCommand.None);
					}
					
					m_multiselectedIcons.Add(icon);
				}
			}

			Vector2 pos = m_renderer.TileCenterToScreen(m_multiselectedTile);

			bool haveParty = m_multiselectedParty != null;
			// With an anchor party and an even number of icons, the row is shifted right by half a
			// button.
			if(haveParty && m_multiselectedEntities.Count % 2 == 0) {
				pos.x += GameUI.ButtonWidth * 0.5f;
			}

			// Row width is n buttons plus n-1 gaps, for example 3 buttons take 3W + 2S; the
			// backing box adds one spacing of padding on every side.
			float width = m_multiselectedEntities.Count * GameUI.ButtonWidth + (m_multiselectedEntities.Count-1) * GameUI.ButtonSpacing;
			float height = GameUI.ButtonHeight;

			Rect containerRect = new Rect(pos.x - 0.5f * (width + GameUI.ButtonSpacing * 2f), pos.y - GameUI.ButtonHeight - GameUI.ButtonSpacing, width + GameUI.ButtonSpacing * 2, height + GameUI.ButtonSpacing * 2);

			// A left click outside the pop-up closes it and goes back to the anchor party, copied
			// first because the Mode setter clears m_multiselectedParty.
			if(containerRect.Contains(GameUI.MousePosition) == false && GameUI.GetMouseButtonUp(0))
			{
				if(m_multiselectedParty != null) 
				{
					WorldParty selectedParty = m_multiselectedParty;
					Mode = UIMode.PartySelected;
					m_selectedParty = selectedParty;
				}
				else {
					Mode = UIMode.Default;
				}
				return;
			}

			UnityEngine.GUI.color = ToolTipUI.Instance.BoxColor;
			UnityEngine.GUI.Box(containerRect, string.Empty);
			UnityEngine.GUI.color = Color.white;

			float x = pos.x - 0.5f * width;
			float y = pos.y - GameUI.ButtonHeight;

			// Objects chosen from the pop-up are visited by the anchor party, or else by the first
			// party listed before them.
			WorldParty firstParty = m_multiselectedParty;

			int index = 0;
			foreach(WorldEntity entity in m_multiselectedEntities)
			{
				ButtonInfo icon = m_multiselectedIcons[index];
				index++;

				if(entity is WorldParty) {
					WorldParty wp = entity as WorldParty;

					if(firstParty == null) {
						firstParty = wp;
					}

					if(m_multiselectedParty == wp && m_multiselectedParty.Position != m_multiselectedTile) {
						if(GameUI.Button(x, y, icon)) {
							Mode = UIMode.PartySelected;
							m_selectedParty = wp;
							// The first call sets a route to the tile; the second then finds the
							// tile equal to the path's end and starts SinglePartyMovement.
							MoveSelectedParty(wp, m_multiselectedTile);
							MoveSelectedParty(wp, m_multiselectedTile);
							return;
						}
					}
					else if(GameUI.Button(x, y, icon)) {
						// Checked before the mode change, which clears m_multiselectedParty.
						bool sameParty = wp == m_multiselectedParty;
						Mode = UIMode.PartySelected;
						m_selectedParty = wp;
						if (sameParty) {
							enabled = false;
							Mode = UIMode.PartyInventory;
							Transform partyInventory = UnityEngine.Object.Instantiate(PartyInventoryUI) as Transform;
							partyInventory.GetComponent<PlayerHud>().Party = SelectedParty.Party;

							partyInventory.GetComponent<PlayerHud>().OnDone = delegate() {
								enabled = true;
								Mode = WorldUI.UIMode.PartySelected;
								UnityEngine.Object.Destroy(partyInventory.gameObject);
							};
						}
						return;
					}
				}
				else
				{
					WorldObject wo = entity as WorldObject;
					
					if(GameUI.Button(x, y, icon)) {
                        // Owned towns open without a party; other objects need a party that the
                        // object accepts.
                        if (wo is Town && ( wo as Town).Owned)
                        {
                            this.Mode = UIMode.ObjectSelected;
                            this.m_selectedObject = wo;
							wo.BeginInteraction(null);
							return;
						}
						else if(firstParty != null) {

							if(wo.WantInteraction(firstParty)) {
								WorldParty p = firstParty;
								Mode = UIMode.PartySelected;
								m_selectedParty = p;
								
								m_selectedObject = wo;
								// The mode passes through PartySelected first, so that state's
								// tutorial flag is also set before the interaction mode.
								Mode = UIMode.PartyObjectInteraction;
								m_selectedParty = p;
								wo.BeginInteraction(p);
								
								// When the object asks for it, a read-only party HUD is shown and
								// destroyed by the object's end-of-interaction callback, which
								// then unhooks itself.
								if(wo.ShowPartyUI()) {
									Transform partyInventory = UnityEngine.Object.Instantiate(PartyInventoryUI) as Transform;
									partyInventory.GetComponent<PlayerHud>().Party = p.Party;
									partyInventory.GetComponent<PlayerHud>().Mode = PlayerHudMode.Disable;
									
									wo.OnEndInteraction = delegate() {
										UnityEngine.Object.DestroyObject(partyInventory.gameObject);
										wo.OnEndInteraction = null;
									};
								}
								
								return;
							}
						}
					}
				}
				x += GameUI.ButtonWidth + GameUI.ButtonSpacing;
			}
		}
		else if (Mode == UIMode.PartySelected) {
			// Falls back to Default if the selected party is gone or empty.
			if (m_selectedParty == null || m_selectedParty.Party == null || m_selectedParty.Party.IsEmpty) {
				Mode = UIMode.Default;
				return;
			}
			if(WorldTileArea.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
			{
				List<WorldEntity> entities = SelectAllEntities(mousePosTile);

				int numParties = 0;
				int numTowns = 0;
				int numObjects = 0;

				foreach(WorldEntity we in entities) {
					if(we is WorldParty) {
						numParties++;
					} else if(we is Town) {
						numTowns++;
					} else if(we is WorldObject) {
						numObjects++;
					}
				}

				bool sameTile = mousePosTile == m_selectedParty.Position;
				// && binds tighter than ||, so the pop-up opens for another party on the own tile,
				// for any party on a different tile, or for any town anywhere.
				if(sameTile && numParties > 1 || (sameTile == false && numParties > 0 || numTowns > 0)) {
					m_multiselectedTile = mousePosTile;
					// Objects on a different tile are left out, and they are only listed when the
					// click is on the party's own tile.
					m_multiselectedEntities = entities.Where(e => (e is WorldParty || (sameTile && e is WorldObject) || e is Town) 
					                                         && (e is TownProxy == false)
					                                         ).ToList();
					m_multiselectedParty = SelectedParty;
					// The selected party is removed and reinserted at index Count/2. For a distant
					// town, [town] becomes [party, town], and the party shows "Move Here".
					m_multiselectedEntities.Remove(m_multiselectedParty);
					int mid = m_multiselectedEntities.Count / 2;
					m_multiselectedEntities.Insert(mid, m_multiselectedParty);
					Mode = UIMode.MulitSelect;
					return;
				}
				else if(numObjects > 0 && sameTile) {
					WorldObject o = entities.First(e => e is WorldObject) as WorldObject;
					if(o.WantInteraction(SelectedParty)) {
						m_selectedObject = o;
						Mode = UIMode.PartyObjectInteraction;
						o.BeginInteraction(SelectedParty);

						if(o.ShowPartyUI()) {
							Transform partyInventory = UnityEngine.Object.Instantiate(PartyInventoryUI) as Transform;
							partyInventory.GetComponent<PlayerHud>().Party = SelectedParty.Party;
							partyInventory.GetComponent<PlayerHud>().Mode = PlayerHudMode.Disable;

							o.OnEndInteraction = delegate() {
								UnityEngine.Object.DestroyObject(partyInventory.gameObject);
								o.OnEndInteraction = null;
							};
						}

						return;
					}
					else {                        
						MoveSelectedParty(m_selectedParty, mousePosTile);
					}
				}
				else {
					MoveSelectedParty(m_selectedParty, mousePosTile);
				}
			}
		}
		else if(Mode == UIMode.DialogSelected) {
			// Interact is polled on each GUI pass until it returns true; the object is then closed
			// and the UI returns to the party if it still has living members.
			if(m_selectedObject.Interact())
			{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;
				if(m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
				{
					Mode = UIMode.PartySelected;
				}
				else
				{
					Mode = UIMode.Default;
				}
			}
		}
		else if(Mode == UIMode.ObjectSelected) {
			if(m_selectedObject.Interact())
			{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;
				if(m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
				{
					Mode = UIMode.PartySelected;
				}
				else
				{
					Mode = UIMode.Default;
				}
			}
		}
		else if(Mode == UIMode.PartyObjectInteraction) {
			if(m_selectedObject.Interact())	{
				m_selectedObject.EndInteraction();
				m_selectedObject = null;
				if(m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
				{
					Mode = UIMode.PartySelected;
				}
				else
				{
					Mode = UIMode.Default;
				}
			}
		}

		if(Mode == UIMode.Default || Mode == UIMode.PartySelected)
		{
			if(WorldTileArea.Contains(GameUI.MousePosition))
			{
				List<WorldEntity> entities = SelectAllEntities(mousePosTile);
				//Filter out current party from tool tip
				entities.RemoveAll(e => e is WorldParty);
				if(entities.Count > 0)
				{

					WorldEntity e = entities[0];
					string text = string.Empty;
					if(e is Town)
					{
						Town town = e as Town;
						text = town.Name;
                        if (town is CapturableTown) {
                            CapturableTown ct = town as CapturableTown;
                            TownAllianceLevel level = CapturableTown.GetAllianceLevel(ct.Alliance);
                            // Capturable towns add their alliance level, derived from the Alliance
                            // value.
                            text += "\n Town is " + level;
                        }
					}
					else if (e is WorldObject && e is TownProxy == false)
					{
						WorldObject o = e as WorldObject;

						text = o.Name;

						if(o is DungeonWorldObject)
						{
							DungeonWorldObject dungeon = o as DungeonWorldObject;
							if(dungeon.Cleared)
							{
								if(dungeon is CrystalTowerWorldObject)
								{
									text += "\n Sealed";
								}
                                else if (dungeon.Name == "The Forge")
                                {
                                    text += "\n Inactive";
                                }
								else
								{
									text += "\n Cleared";
								}
							}
							else
							{
								// Stored levels start at 0, so a level 0 dungeon is shown as "Lv
								// 1".
								text += "\n Lv " + (dungeon.AdjustedLevel + 1);
                                if (this.Mode == UIMode.PartySelected)
                                {
                                    // The risk rating needs a party to compare against, so it
                                    // appears only while one is selected.
                                    text += "\n Risk: " + dungeon.GetDangerLevel(m_selectedParty.Party);
                                }
                                if (dungeon.NumTowers > 1)
                                {
                                    text += "\n " + dungeon.NumTowers + " parties required";
                                }
							}
						}
						else if(o is MonsterWorldObject)
						{
							MonsterWorldObject monster = o as MonsterWorldObject;
							text += "\n Lv " + (monster.Level + 1);
							if(Mode == UIMode.PartySelected)
							{
                                text += "\n Risk: " + monster.GetDangerLevel(m_selectedParty.Party);
							}
						}
					}

					Vector2 pos = m_renderer.TileCenterToScreen(mousePosTile);
					// The tooltip area is a 32 by 32 square centred on the tile.
					ToolTipUI.SetToolTip(new Rect(pos.x-16f, pos.y-16f, 32f, 32f), text);
				}
			}
		}
	}

	private void MoveSelectedParty(WorldParty party, Point mouseTile)
	{
		// Clicking the end of the current path again confirms it and starts moving this party,
		// with the timer primed so the first step comes soon.
		if(party.Path != null && mouseTile == party.Path.Path.Last()) {
			//OK fine we'll go
			Mode = UIMode.SinglePartyMovement;
			m_movementTimer = MovementRate * 0.8f;
		} else if(party.Path != null && mouseTile == SelectedParty.Path.Path.First()) {
			// Clicking the first tile of the path clears the route; any other tile asks the world
			// to route the party there.
			party.Path = null;
		} else {
			Game.World.RoutePartyTo(party, mouseTile);

			Debug.Log(string.Format("Move To " + mouseTile));
		}
	}

	public static Texture2D CreateMap(World world, bool maskReveal) {
		// Colour table indexed by the terrain byte of each tile, so terrain values must be 0 to 7.
		Color[] map = new Color[8];
		map[0] = new Color32(0x00, 0x26, 0xFF, 0xFF);//TerrainTypes.Water
		map[1] = new Color32(0x41, 0xB2, 0x00, 0xFF);//Plains
		map[2] = new Color32(0xFF, 0xD6, 0x0C, 0xFF);//Desert
		map[3] = new Color32(0x99, 0x99, 0x00, 0xFF);//Hills
		map[4] = new Color32(0x60, 0x60, 0x60, 0xFF);//Mountains
		map[5] = new Color32(0x15, 0x3B, 0x00, 0xFF);//Forest
		map[6] = new Color32(0x00, 0x89, 0x40, 0xFF);//Swamp
		map[7] = new Color32(0x00, 0x00, 0x00, 0xFF);//Tundra

		Color shroudMask = new Color32(0x00, 0x00, 0x00, 0xFF);

		// Each tile takes two pixels side by side; rows are written as Height-1-y because texture
		// row 0 is at the bottom.
		Texture2D topoMap = new Texture2D(world.Width*2, world.Height, TextureFormat.RGB24, false);
		for(int y = 0; y < world.Height; ++y)
		{
			for(int x = 0; x < world.Width; ++x)
			{
				Color tileColor = map[(int)world.Terrain[x, y]];
				// With maskReveal, tiles the player has not seen are painted with the shroud
				// colour.
				if(maskReveal && world.IsTileVisible(new Point(x, y)) == false)
				{
					tileColor = shroudMask;
				}
				topoMap.SetPixel(x * 2, world.Height-1-y, tileColor);
				topoMap.SetPixel(x * 2 + 1, world.Height-1-y, tileColor);
			}
		}
		topoMap.Apply();
		return topoMap;
	}

	public static Texture2D CreateObjectMap(World world) {

		Color townColor = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
		Color neutralTownColor = new Color32(0x7F, 0x7F, 0x7F, 0xFF);
		Color dungeonColor = new Color32(0xFF, 0x00, 0x00, 0xFF);
		Color clearedDungeonColor = new Color32(0x5B, 0x00, 0x00, 0xFF);
		Color monsterColor = new Color32(0x7F, 0x7F, 0x7F, 0xFF);
		Color treasureColor = new Color32(0xFF, 0xFF, 0x7F, 0xFF);
		Color crystalColor = new Color32(0x7F, 0xFF, 0xFF, 0xFF);
		Color emptyColor = new Color32(0x00, 0x00, 0x00, 0x00);


		// Transparent overlay the same size as the terrain map; objects use the right-hand pixel
		// of each tile.
		Texture2D mask = new Texture2D(world.Width*2, world.Height, TextureFormat.RGBA32, false);
		for(int y = 0; y < world.Height; ++y)
		{
			for(int x = 0; x < world.Width; ++x)
			{
				Color maskColor = emptyColor;
				mask.SetPixel(x * 2, world.Height-1-y, maskColor);
				mask.SetPixel(x * 2 + 1, world.Height-1-y, maskColor);
			}
		}

		foreach(WorldObject wo in world.Objects)
		{
			// Objects on hidden tiles are left off the map.
			if(world.IsTileVisible(wo.Position) == false) continue;

			if (wo is Town) {
				Town t = wo as Town;
				mask.SetPixel(wo.Position.X * 2+1, world.Height-1-wo.Position.Y, t.Owned ? townColor : neutralTownColor);
			} else if(wo is DungeonWorldObject) {
				mask.SetPixel(wo.Position.X * 2+1, world.Height-1-wo.Position.Y, (wo as DungeonWorldObject).Cleared ? clearedDungeonColor : dungeonColor);
			} else if(wo is MonsterWorldObject) {
				// Monsters are skipped here and drawn by CreatePlayerMap instead.
				continue;
			} else if(wo is TreasureWorldObject) {
				// A treasure whose type is named "Crystal" gets its own colour; any other object
				// type falls through to the last branch.
				mask.SetPixel(wo.Position.X * 2+1, world.Height-1-wo.Position.Y, wo.Type.Name == "Crystal" ? crystalColor : treasureColor);
			} else {
				mask.SetPixel(wo.Position.X * 2+1, world.Height-1-wo.Position.Y, monsterColor);
			}
		}

		mask.Apply();
		return mask;
	}

	public static Texture2D CreatePlayerMap(World world) {
		// One colour per party slot; party colour is chosen by list index, so the table covers
		// indices 0 to 5.
		Color[] partyColors = new Color[6];
		partyColors[0] = new Color32(0x00, 0x00, 0xFF, 0xFF);
		partyColors[1] = new Color32(0xFF, 0xFF, 0x00, 0xFF);
		partyColors[2] = new Color32(0xFF, 0x00, 0x00, 0xFF);
		partyColors[3] = new Color32(0x00, 0xFF, 0x00, 0xFF);
		partyColors[4] = new Color32(0xBF, 0x00, 0xFF, 0xFF);
		partyColors[5] = new Color32(0xFF, 0x7F, 0xFF, 0xFF);
		Color emptyColor = new Color32(0x00, 0x00, 0x00, 0x00);

		Texture2D mask = new Texture2D(world.Width*2, world.Height, TextureFormat.RGBA32, false);
		for(int y = 0; y < world.Height; ++y)
		{
			for(int x = 0; x < world.Width; ++x)
			{
				Color maskColor = emptyColor;
				mask.SetPixel(x * 2, world.Height-1-y, maskColor);
				mask.SetPixel(x * 2 + 1, world.Height-1-y, maskColor);
			}
		}

		foreach(WorldParty wp in world.Parties) {
			int colorIndex = world.Parties.IndexOf(wp);
			// Parties use the left-hand pixel of the tile, so a party and an object on the same
			// tile stay visible together; parties are drawn even on hidden tiles.
			mask.SetPixel(wp.Position.X * 2, world.Height-1-wp.Position.Y, partyColors[colorIndex]);
		}

		Color monsterColor = new Color32(0xFF, 0x00, 0xFF, 0xFF);
		foreach(WorldObject wo in world.Objects) {
			if(world.IsTileVisible(wo.Position) == false) continue;
			if(wo is MonsterWorldObject) {
				// Visible monsters are drawn on the right-hand pixel.
				mask.SetPixel(wo.Position.X * 2+1, world.Height-1-wo.Position.Y, monsterColor);
			}
		}


		mask.Apply();
		return mask;
	}
}
