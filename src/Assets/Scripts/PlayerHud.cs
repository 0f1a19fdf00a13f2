/*
 * Draws the party's profile panels, the compass and the adventure controls each GUI frame, and
 * turns clicks and keys into mode changes, character selection, skill or item use and movement
 * commands. Update eases the compass toward the facing direction. It also turns attack effects on
 * party characters into timed flash modifiers and keeps the turn manager paused while an inventory
 * character is selected or the game menu is open. OnGUI handles the save and load keys and then
 * calls RenderUI. Mode is the shared state, and setting it always destroys any open skill or item
 * menu. The menus made by SetSkillSelectionMode and SetItemSelectionMode pass their choice to
 * UseSkill, which either executes at once or switches to Target mode and waits on the
 * OnPlayerSelected, CanPlayerSelect and OnSelectionCancel callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[RequireComponent(typeof(PlayerInventoryHud))]
public class PlayerHud : MonoBehaviour
{
	/// <summary>
	/// RenderUI draws empty placeholder profiles for every slot from Party.Members.Count up to this
	/// count, two per row.
	/// </summary>
	private int MaxCreatureSlots = 8;
	
	public int GUIDepth;
	public BattleItemUI ItemMenu;
	public BattleSkillUI SkillMenu;
	
	public bool ShowOverlay;
	public Texture Overlay;
	
	public bool ShowCompass;
	public Texture Compass;
	public Texture CompassMask;
	public Rect CompassRect;
	public Rect CompassMaskRect;
	/// <summary>
	/// Only x changes at runtime, eased each Update toward the facing angle; the rest is used as
	/// set when drawing the compass texture.
	/// </summary>
	public Rect CompassUV;
	/// <summary>
	/// Added to each facing's quarter-turn position, so the texture's East can sit at any
	/// horizontal offset.
	/// </summary>
	public float CompassUVOffset;

	public Rect UIRect;
	
	private PlayerHudMode m_mode;
	/// <summary>
	/// Setting any value, even the current one, destroys the open skill or item menu first, so
	/// every mode change closes it.
	/// </summary>
	public PlayerHudMode Mode 
	{ 
		get { return m_mode; } 
		set {
			if (null != m_activeMenu) {
				Destroy(m_activeMenu);
				m_activeMenu = null;
			}
			
			m_mode = value; 
		}
	}
	
	public Party Party { get;set; }
	/// <summary>
	/// Menu object created by SetSkillSelectionMode or SetItemSelectionMode; the Mode setter
	/// destroys it.
	/// </summary>
	private GameObject m_activeMenu;
	/// <summary>
	/// Set by UseSkill for Target mode and cleared again after a pick or cancel. RenderUI calls
	/// CanPlayerSelect for each slot and OnSelectionCancel without a null check, so both must be
	/// set before Mode becomes Target.
	/// </summary>
	public Action<Creature> OnPlayerSelected;
	public Func<Creature, bool> CanPlayerSelect;
	public Action OnSelectionCancel;
	public Action OnDone;
		
	/// <summary>
	/// Drawn beside the active character's profile; only the names "Skill", "Item" and "Equip" have
	/// behaviour in RenderUI.
	/// </summary>
	public ButtonInfo[] PlayerActions;
	private PlayerInventoryHud m_inventory;
	private List<VisualModifier> m_modifiers;
	/// <summary>
	/// True from opening the game menu until its dialog's OnDone runs; Update keeps the turn
	/// manager paused meanwhile.
	/// </summary>
	private bool m_gameMenuOpen;
	
    public UIDialog LogDialog;
	
	// Info
	public ButtonInfo HelpButton;
	public Vector2 HelpButtonPos;
	
	/// <summary>
	/// Grid of adventure controls built in Start; RenderUI lays it out as two rows and switches on
	/// each button's Name.
	/// </summary>
	private ButtonInfo[] Buttons;
	
	/// <summary>
	/// UIRect spans the whole screen and is the group RenderUI draws in. Effects are cleared on
	/// active members so effects pending before the HUD starts are not turned into flashes by the
	/// first Update.
	/// </summary>
	private void Start() {
		UIRect = new Rect(0, 0, GameUI.ScreenWidth, GameUI.ScreenHeight);
		
		m_modifiers = new List<VisualModifier>();
		m_inventory = GetComponent<PlayerInventoryHud>();
			
		foreach (Creature c in Party.ActiveMembers) {
			c.Effects.Clear();
		}
		
		Buttons = new ButtonInfo[]
		{
			GameUI.CreateButtonInfo("Pass", "Wait", IconTypes.Hourglass, KeyCommand.Wait),
			GameUI.CreateButtonInfo("LeftTurn", "Turn Left", IconTypes.LeftTurn, KeyCommand.TurnLeft),
			GameUI.CreateButtonInfo("Up", "Move Forward", IconTypes.Up, KeyCommand.MoveForward),
			GameUI.CreateButtonInfo("RightTurn", "Turn Right", IconTypes.RightTurn, KeyCommand.TurnRight),
			GameUI.CreateButtonInfo("Map", "Show Map", IconTypes.Map, KeyCommand.ShowMap),
			GameUI.CreateButtonInfo("Next", "Next Party", IconTypes.Swap, KeyCommand.NextParty),
			GameUI.CreateButtonInfo("Left", "Move Left", IconTypes.Left, KeyCommand.MoveLeft),
			GameUI.CreateButtonInfo("Down", "Move Back", IconTypes.Down, KeyCommand.MoveBackward),
			GameUI.CreateButtonInfo("Right", "Move Right", IconTypes.Right, KeyCommand.MoveRight),
			GameUI.CreateButtonInfo("Menu", "Main Menu", IconTypes.Settings, KeyCommand.Settings),
		};
		
		// Every grid button starts Silent; at draw time this is OR'd with Normal, except where the
		// Next or automated-player rules replace the options.
		foreach (var button in Buttons) {
            button.Options = GameUI.ButtonOptions.Silent;
		}
	}
	
    /// <summary>
    /// Interpolates on a circle of length 1, going the short way round, and does not wrap the
    /// result. For example, start 0.9, end 0.1, value 0.5: end - start = -0.8 &lt; -0.5, so diff =
    /// ((1 - 0.9) + 0.1) * 0.5 = 0.1 and the result is 1.0. The reverse, start 0.1 and end 0.9,
    /// gives diff = -0.1 and a result of 0.0.
    /// </summary>
    public static float Clerp(float start, float end, float value){
        float min = 0f;
        float max = 1f;
		float half = Mathf.Abs((max - min) / 2.0f);
		float retval = 0.0f;
		float diff = 0.0f;
		
		if ((end - start) < -half){
			diff = ((max - start) + end)*value;
			retval = start + diff;
		} else if ((end - start) > half) {
			diff = -((max - end) + start)*value;
			retval = start + diff;
		} else {
			retval = start + (end - start)*value;
		}
		
		return retval;
	}
	
	/// <summary>
	/// The Mode setter already destroys the active menu and clears the field.
	/// </summary>
	public void Reset() {
		Mode = PlayerHudMode.Default;
		
		if (null != m_activeMenu) {
			Destroy(m_activeMenu);
		}
	}
	
	void Update()
	{
        if (Game.CurrentMode == GameMode.Adventure)
        {
			GridTransform transform = GetComponent<GridTransform>();
			float angle = 0.0f;
			// Each facing is a quarter of the compass texture: East 0, South 0.25, West 0.5, North
			// 0.75, each plus CompassUVOffset.
			switch (transform.Direction)
			{
			  case  GridDirection.East: 
			    angle = 0.0f + CompassUVOffset;
				break;
			  case  GridDirection.South: 
			    angle = 0.25f + CompassUVOffset;
				break;
			  case  GridDirection.West: 
			    angle = 0.5f + CompassUVOffset;
				break;
			  case  GridDirection.North: 
			    angle = 0.75f + CompassUVOffset;
				break;
			}
			// Moves a fraction 4 × deltaTime of the way each frame, about 0.067 at 60 frames per
			// second, so the compass eases rather than snaps.
			CompassUV.x = Clerp(CompassUV.x, angle, Time.deltaTime*4.0f);
			// Shifting by a full turn of 1 keeps x between -0.5 and 1.5 after Clerp has run past
			// the ends.
			if (CompassUV.x < -0.5f) {
				CompassUV.x += 1.0f;
			} else if (CompassUV.x > 1.5f) {
				CompassUV.x -= 1.0f;
			}
		}
        
		// Recomputed every frame, so the pause lasts exactly as long as either condition holds.
		TurnManager.Instance.Paused = null != m_inventory.SelectedCharacter || m_gameMenuOpen;
				
		// Each BattleEffectAttacked on a character adds a 0.8 second flash, red for a hit and
		// white otherwise. Effects are cleared every frame, so each one makes only one flash.
		for(int i = 0; i < Party.Members.Count; i++ ) {
			Character c = Party.Members[i] as Character;
			if (c != null) {
				foreach(BattleEffect effect in c.Effects) {
					if (effect is BattleEffectAttacked) {
						BattleEffectAttacked b = effect as BattleEffectAttacked;
						m_modifiers.Add(new VisualModifierFlash {
							Target = (Creature)c,
							StartTime = Time.time,
							Duration = 0.8f,
							FlashRate = 0.2f,
							NextFlash = Time.time,
							Color = b.Hit ? new Color(1, 0, 0, 0.5f) : new Color(1, 1, 1, 0.5f),
						});
					}
				}
				
				c.Effects.Clear();
			}
		}
		
		// A modifier is dropped once StartTime + Duration has passed.
		m_modifiers.RemoveAll(vm => vm.StartTime + vm.Duration < Time.time);
	}
	
	private void OnGUI()
	{
        // Nothing is drawn for an empty party or in Hide mode.
        if (Party.Members.Count == 0)
        {
            return;
        }
        
		if (Mode == PlayerHudMode.Hide) {
			return;
		}
        
        // Save and load only work in adventure turn mode and not during the ClearMini mission.
        // Either key returns early, so nothing is drawn this frame, even when the request is
        // refused.
        if (TurnManager.TurnModes.Adventure == TurnManager.Instance.Mode) {
			if (GameUI.KeyPressed(KeyCommand.Save)) 
			{
				MissionManager adv = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
				if (adv.CurrentMission != MissionType.ClearMini) {
					SaveLoadXml.SaveGame(FlowController.Instance.SaveSlot);
					MessageLog.AddMessage("Game Saved");
				}
				return;
			} 
			else if (GameUI.KeyPressed(KeyCommand.Load)) 
			{
				MissionManager adv = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
				
				if (adv.CurrentMission != MissionType.ClearMini) {
					SaveLoadXml.LoadGame(FlowController.Instance.SaveSlot);
					MessageLog.AddMessage("Game Loaded");
				}
				return;
			}
		}

		GameUI.Setup();
        GameUI.BeginGroup(UIRect);
		
		RenderUI();
		
		GameUI.EndGroup();
	}
	
	
	/// <summary>
	/// Draws the compass, the party profiles with their selection handling and the filler slots.
	/// Then it draws the active character's action menu, and finally the controls for the current
	/// mode. Several branches return mid-frame once a choice has changed the mode.
	/// </summary>
	private void RenderUI()
	{
		GUI.depth = GUIDepth;
		if (Game.CurrentMode == GameMode.Adventure) {
			if (ShowCompass) {
				GUI.DrawTextureWithTexCoords(CompassRect, Compass, CompassUV);
				GUI.DrawTexture(CompassMaskRect, CompassMask);
			}
			
			// Releasing the left button over the compass opens the log dialog.
			if (CompassRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0)) {
                UIManager.ShowDialog(LogDialog);
			}
		}
		
		for(int i = 0; i < Party.Members.Count; i++ ) {
			Character c = Party.Members[i] as Character;
			int row = i / 2;
			bool enabled = (c != null);
			if (Mode == PlayerHudMode.Target) {
				enabled = enabled && CanPlayerSelect((Creature)c);
			}
			
			// Even indices go in the left column and odd ones in the right, with
			// BattleProfileOffsetX pushing both inward. For i = 0, x = OffsetX; for i = 1, x =
			// ScreenWidth - BattleProfileWidth - OffsetX.
			float x = (float)(i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth) + GameUI.BattleProfileOffsetX * (1 - (i % 2) * 2);
			float y = GameUI.BattleProfileHeight * row + GameUI.BattleProfileOffsetY;
			
			bool clicked = false;
			// Only enabled profiles react to digit keys; '1' maps to slot 0, and '0' gives -1,
			// which matches no slot.
			if (enabled && Event.current.isKey && Char.IsDigit(Event.current.character)){
				int number = Event.current.character - '1';
				if (number == i) {
					clicked = true;
					Event.current.Use();
				}
			}
				
			// Cancel in Inventory mode closes the inventory, unpauses and leaves RenderUI at once.
			if (Mode == PlayerHudMode.Inventory) {
				if (GameUI.KeyPressed(KeyCommand.Cancel)) {
					m_inventory.SelectedCharacter = null;
					m_inventory.enabled = false;
					TurnManager.Instance.Paused = false;
					Mode = PlayerHudMode.Default;
					return;
				}
			}
			
			// If the button is clicked...
			if (GameUI.DrawBattleProfile(c, x, y, enabled, TurnManager.Instance.Mode == TurnManager.TurnModes.Battle) || clicked )
			{
				if (Mode == PlayerHudMode.Target) {
					// ... and we're selecting something, use this one
					if(OnPlayerSelected != null) {
						OnPlayerSelected(c);
						return;
					}
				} else if (TurnManager.TurnModes.Adventure == TurnManager.Instance.Mode) {
					// ... or we're waiting to select a character, select this one
					if (Mode == PlayerHudMode.Default) {
						// Default becomes SelectPlayer so the branch below treats the click as a
						// selection.
						Mode = PlayerHudMode.SelectPlayer;
					} 
					
					if (Mode == PlayerHudMode.Inventory) {
						// Clicking the character already shown in the inventory closes it.
						// Clicking another makes that one the only active character and opens its
						// inventory.
						if (m_inventory.SelectedCharacter == c) {
							m_inventory.SelectedCharacter = null;
							m_inventory.enabled = false;
							TurnManager.Instance.Paused = false;
							Mode = PlayerHudMode.Default;
						} else {
							foreach(Creature p in Party.ActiveMembers) {
								p.Active = false;
							}
							
							c.Active = true;
							m_inventory.SelectedCharacter = c;
							m_inventory.enabled = true;
							TurnManager.Instance.Paused = true;							
							Mode = PlayerHudMode.Inventory;
						}
					} else if (Mode == PlayerHudMode.SelectPlayer || Mode == PlayerHudMode.Skill || Mode == PlayerHudMode.Item) {
						// Always unselect the current character
						Creature player = Party.ActiveMembers.Where(m => m.Active).FirstOrDefault();
						
						// Every member is deactivated before deciding, so at most one stays
						// active.
						foreach(Creature p in Party.ActiveMembers) {
							p.Active = false;
						}
						
						// But if we're selecting the one that was already selected, unselect it
						if (c == player) {
							TurnManager.Instance.Paused = false;
							Mode = PlayerHudMode.Default;
						} else {
							// Select this one
							c.Active = true;
						}
						
						// Mode is still Skill or Item only when a different character was picked,
						// so that character's menu is rebuilt. Setting Mode inside the helper
						// destroys the old menu.
						if (Mode == PlayerHudMode.Skill) {
							SetSkillSelectionMode(c);
							return;
						} else if (Mode == PlayerHudMode.Item) {
							SetItemSelectionMode (c);
							return;
						}
					}
				}
			}

			// Set up visual modifications
			foreach(VisualModifier modifier in m_modifiers) {
				// Apply tints the GUI colour, the white texture is drawn over the profile, and the
				// colour is reset for later drawing.
				if (modifier.Target == c) {
					modifier.Apply();
					GUI.DrawTexture(new Rect(x, y, GameUI.ProfileWidth, GameUI.ProfileHeight), GameUI.White);
					GUI.color = Color.white;
				}
			}
			
			// Draw numbers for target selection
			if (enabled && Mode == PlayerHudMode.Target) {
				// Slot i is labelled i + 1, matching the digit key that picks it.
				GameUI.Label(x + GameUI.BattleProfileWidth / 2, y + GameUI.ProfileHeight / 2 - 6, (i + 1).ToString(), TextAlignment.Center);
			}
		}
		
		// Render the view filler info on the main menu
		for(int i = Party.Members.Count; i < MaxCreatureSlots; i++ ) {
			int row = i / 2;
			// Filler slots use no inward offset and are never interactive.
			GameUI.DrawBattleProfile((Character)null,
			                         (float)(i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth), 
			                         GameUI.BattleProfileHeight * row, 
			                         true, 
			                         false);
		}
		
		// If there we're waiting to select an action, do so now
		if (TurnManager.TurnModes.Adventure == TurnManager.Instance.Mode)
		{
			// The first active member, if any, is the one whose action menu is shown.
			Character player = Party.ActiveMembers.Where(c => c.Active).FirstOrDefault() as Character;
			
			// IndexOf gives -1 when nobody is active; index is only used when player is not null.
			int index = Party.Members.IndexOf(player);
			if (Mode == PlayerHudMode.Default || Mode == PlayerHudMode.SelectPlayer) {
				if (null != player) {
					// The game stays paused while the action menu is shown.
					TurnManager.Instance.Paused = true;
					float x = (float)(index % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth);
					
					// Determine where the action menu should start
					if (index % 2 == 0) {
						x += GameUI.BattleProfileWidth + GameUI.ButtonSpacing;
					} else {
						x -= (GameUI.ButtonWidth + GameUI.ButtonSpacing) * PlayerActions.Length;
					}
					// Centres the button row vertically within the profile's row.
					float y = GameUI.BattleProfileHeight * (index / 2) + (GameUI.BattleProfileHeight - GameUI.ButtonHeight) * 0.5f;
					
					for (int i = 0; i < PlayerActions.Length; i++) 
					{
						// Draw the actions they can take
						if (GameUI.Button(x, y, PlayerActions[i])) {
							string action = PlayerActions[i].Name;
							
							if ("Skill" == action) {
								SetSkillSelectionMode(player);
								return;
							} else if ("Item" == action) {
								SetItemSelectionMode(player);
								return;
							} else if ("Equip" == action) {
								// Equip does not return, so the rest of the action row is still
								// drawn this frame.
								Mode = PlayerHudMode.Inventory;
								m_inventory.SelectedCharacter = player;
								m_inventory.enabled = true;
							}
						}
						
						x += GameUI.ButtonWidth + GameUI.ButtonSpacing;
					}
					
					// Center the cancel button at the bottom
					if (GameUI.Button((GameUI.ScreenWidth - GameUI.ButtonWidth) * 0.5f, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.CancelButton)) {
						// Unselect the player
						if (null != OnDone) {
							// The cancel button fires OnDone and clears the active character
							// before returning to Default.
							OnDone();
						}								
						if (null != player) {
							player.Active = false;
						}
						Mode = PlayerHudMode.Default;
						return;
					}
				}
				
				// While paused or outside adventure game mode, any left-button release ends the
				// selection the same way as the cancel button.
				if (Game.CurrentMode != GameMode.Adventure || TurnManager.Instance.Paused) {
					if (GameUI.GetMouseButtonUp(0)) {
						// Unselect the player
						if (null != OnDone) {
							OnDone();
						}								
						if (null != player) {
							player.Active = false;
						}
						Mode = PlayerHudMode.Default;
						return;
					}
				}
			}
		}
		
		if (Mode == PlayerHudMode.Disable) {
			// Nothing to draw while disabled
		} else if (Mode == PlayerHudMode.Target) {
			// If we are selecting a target, show a cancel option
			if (GameUI.Button((GameUI.ScreenWidth - GameUI.ButtonWidth) * 0.5f, 120f + GameUI.ButtonHeight, GameUI.CancelButton)) {
				// OnSelectionCancel is called unchecked; UseSkill sets it together with Target
				// mode.
				OnSelectionCancel();
			}
		} else if (Game.CurrentMode != GameMode.Adventure) {
			// Outside adventure game mode, the cancel button returns to Default before calling
			// OnDone.
			if (GameUI.Button((GameUI.ScreenWidth - GameUI.ButtonWidth) * 0.5f, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.CancelButton)) {
				Mode = PlayerHudMode.Default;
				OnDone();
			}
		} else {
			// The movement grid appears only in Default mode with no dialog open, no pause and no
			// inventory character.
			if (Mode == PlayerHudMode.Default && Game.CurrentMode == GameMode.Adventure) {
            if (TurnManager.TurnModes.Adventure == TurnManager.Instance.Mode || TurnManager.Instance.Mode == TurnManager.TurnModes.InteractUI) {
                if (null == UIManager.CurrentDialog && !TurnManager.Instance.Paused && null == m_inventory.SelectedCharacter) {
    				int columns = 2;
    				// With 10 buttons this is 5, used as buttons per row: i / 5 gives row 0 for
    				// buttons 0–4 and row 1 for buttons 5–9.
    				int rows = Buttons.Length / columns; // two rows, for now
    				PlayerController player = GetComponent<PlayerController>();
    				
    				// Draw the info button
    				if (GameUI.Button(HelpButtonPos.x, HelpButtonPos.y, HelpButton)) {
    					UIDialog dialog = UIManager.ShowDialog(UIManager.Instance.HelpMenu);
    					// The HUD hides until the help dialog reports done.
    					dialog.OnDone = () => Mode = PlayerHudMode.Default;
    					Mode = PlayerHudMode.Hide;
    					return;
    				}
    
    				for(int i = 0; i < Buttons.Length; i++) {
    					GameUI.ButtonOptions options = GameUI.ButtonOptions.Normal | Buttons[i].Options;
    					
    					if (Buttons[i].Name == "Next") {
    						// Next is enabled only when more than one player has an enabled
    						// PlayerController, and the Silent option is dropped.
    						int enabledCount = Dungeon.Instance.Players.Sum(p => p.GetComponent<PlayerController>().enabled ? 1 : 0);
    						options = GameUI.ButtonOptions.Disabled;
    						if (enabledCount > 1) {
    							options = GameUI.ButtonOptions.Normal;
    						}
    					}
    					
    					// An automated player can only use Pass.
    					if (player.IsAutomated && Buttons[i].Name != "Pass") {
    						options = GameUI.ButtonOptions.Disabled;
    					}
    					
    					int row = i / rows;
    
    					// Draw the actions they can take
    					float y = 185 + row * GameUI.ButtonHeight;
    					float spacing = GameUI.ButtonSpacing * 4;
    					
    					// Determine where the action menu should start
    					float x = (GameUI.ScreenWidth - (rows * GameUI.ButtonWidth + (rows - 1) * spacing)) * 0.5f;
    					x += (i % rows) * (GameUI.ButtonWidth + spacing);
    					
    					if (GameUI.Button(x, y, Buttons[i], options)) {
    						switch(Buttons[i].Name) {
							case "Map":
								// Toggles the map and points it at this player's grid position.
								GetComponent<MapUI>().enabled = !GetComponent<MapUI>().enabled;
								GetComponent<MapUI>().PlayerTransform = GetComponent<GridTransform>();
								break;
							
							case "Menu":
    							// Pauses until the game menu's OnDone clears the flag and
    							// unpauses.
    							UIDialog dialog = UIManager.ShowDialog(UIManager.Instance.GameMenu);
                                TurnManager.Instance.Paused = true;
                                m_gameMenuOpen = true;
                                dialog.OnDone = delegate() {
    								m_gameMenuOpen = false;
    								TurnManager.Instance.Paused = false;
    							};
								break;
							
							case "Next":
    							// Select next player
    							if (Dungeon.Instance.Players.Count > 1) {
    								// Walks forward cyclically from this player, skipping players
    								// whose controller is disabled. For example, with 3 players at
    								// index 2, it tries 0 and then 1.
    								int currentPlayer = Dungeon.Instance.Players.IndexOf(transform);
    								int nextPlayer = currentPlayer;
    								do {
    									nextPlayer = (nextPlayer + 1) % Dungeon.Instance.Players.Count;
    								} while (!Dungeon.Instance.Players[nextPlayer].GetComponent<PlayerController>().enabled);
    								
    								TurnManager.Instance.SetFocusPlayer(Dungeon.Instance.Players[nextPlayer]);
    							}
								break;
							
							case "Pass":
    							// For an automated player, Pass calls SetActions(null). Otherwise
    							// the player idles and then clutter and objects at its square are
    							// processed. Each action reports to TurnManager.UserActed.
    							if (player.IsAutomated) {
    								player.SetActions(null);
    							} else {
    								player.ActIdle();
    								
                                    // Collect any clutter here
                                    CollectClutter();
                                    
    								// Activate Objects at Current Point
    								ActivateObjects();
    							}
    							TurnManager.Instance.UserActed();
								break;
							
							case "LeftTurn":
    							// A turn of 1 is left and -1 is right.
    							player.ActTurn(1);
    							TurnManager.Instance.UserActed();
								break;
							
							case "Left":
    							player.ActMove(GridDirection.West);
    							TurnManager.Instance.UserActed();
								break;
							
							case "RightTurn":
    							player.ActTurn(-1);
    							TurnManager.Instance.UserActed();
								break;
							
							case "Right":
    							player.ActMove(GridDirection.East);
    							TurnManager.Instance.UserActed();
								break;
							
							case "Up":
    							player.ActMove(GridDirection.North);
    							TurnManager.Instance.UserActed();
								break;
							
							case "Down":
    							player.ActMove(GridDirection.South);
    							TurnManager.Instance.UserActed();
								break;
							}
    					}
    				}
    				
    				// Also map the down arrow and S to backing up during adventure mode
    				if (GameUI.KeyPressed(KeyCode.DownArrow) || GameUI.KeyPressed(KeyCode.S)) {
    					player.ActMove(GridDirection.South);
    					TurnManager.Instance.UserActed();
    				}
    				
                    GUI.color = Color.white;
                    // Returning here skips hiding the map below, so the map stays usable while the
                    // grid is shown.
                    return;
                }
            }
			}

			// Hide the map while the adventure controls aren't shown
			MapUI map = GetComponent<MapUI>();
			if (null != map) {
				map.enabled = false;
			}
		}
        
		GUI.color = Color.white;
    }

	/// <summary>
	/// Friend targeting switches to Target mode and defers execution to OnPlayerSelected; the other
	/// modes execute immediately. The deferred path runs onExecuteCallback before PreExecute, the
	/// immediate path after. PreExecute is skipped when skillOwner is null. Both selection
	/// callbacks clear all three handlers after use.
	/// </summary>
	private void UseSkill(Creature self, Skill skill, int skillLevel, Creature skillOwner, string usedMessage, string usedOnMessage, Action onExecuteCallback, Action onCancelCallback) {
		if (skill.GetTargeting(skillOwner) == SkillTargetingMode.Friend) {
			Mode = PlayerHudMode.Target;
			MessageLog.SetStatus(skill.Name + ": Choose Target");
			
			OnPlayerSelected = (c) => { 
				List<Creature> targets = new List<Creature>();
				targets.Add(c);

				MessageLog.AddMessage(string.Format(usedOnMessage, c.Name));
				if (null != onExecuteCallback) {
					onExecuteCallback();					
				}

				if (null != skillOwner) {
					skill.PreExecute(null, skillLevel, skillOwner, targets);				
				}
				skill.Execute(null, skillLevel, skillOwner, targets, false);
										
				Mode = PlayerHudMode.Default;
				MessageLog.ClearStatus();					
				OnPlayerSelected = null;
				CanPlayerSelect = null;
				OnSelectionCancel = null;
			};
			
			// RenderUI shows profiles failing CanTarget as disabled, so they cannot be picked.
			CanPlayerSelect = (target) => { return skill.CanTarget(target); };
			
			OnSelectionCancel = () => { 
				Mode = PlayerHudMode.Default;
				MessageLog.ClearStatus();
				if (null != onCancelCallback) {
					onCancelCallback();
				}
				OnPlayerSelected = null;
				CanPlayerSelect = null;
				OnSelectionCancel = null;
			};
		} else {
			List<Creature> targets = new List<Creature>();
			
			// Both AllFriends and All target only living party members.
			if (skill.GetTargeting(skillOwner) == SkillTargetingMode.AllFriends || skill.GetTargeting(skillOwner) == SkillTargetingMode.All) {
				targets.AddRange(Party.LivingMembers);
			} else if (skill.GetTargeting(skillOwner) == SkillTargetingMode.RandomFriend) {
				targets.Add(RandomEx.FromArray(Party.LivingMembers));
			} else if (skill.GetTargeting(skillOwner) == SkillTargetingMode.Self) {
				targets.Add(self);
			} else {
				// Any other mode is logged, and the skill still executes with an empty target
				// list.
				Debug.LogError("Wrong targeting mode " + skill.GetTargeting(skillOwner).ToString());
			}
			
			MessageLog.AddMessage(usedMessage);

			if (null != skillOwner) {
				skill.PreExecute(null, skillLevel, skillOwner, targets);				
			}

			if (null != onExecuteCallback) {
				onExecuteCallback();					
			}
			
			skill.Execute(null, skillLevel, skillOwner, targets, false);					

			Mode = PlayerHudMode.Default;
		}
	}
	
	/// <summary>
	/// Mode is set before instantiating, so the setter destroys any previous menu before
	/// m_activeMenu is replaced. Skills use the player's TotalLevel with the player as owner. The
	/// "used on" message ends in a literal {0}, which UseSkill fills with the target's name.
	/// </summary>
	private void SetSkillSelectionMode(Creature activePlayer) {
		Mode = PlayerHudMode.Skill;
						
		BattleSkillUI menu = Instantiate(SkillMenu) as BattleSkillUI;
		menu.Executor = activePlayer as Character;
		if (Game.CurrentMode == GameMode.Adventure) {
			menu.SkillMode = SkillType.Adventure;
		} else {
			menu.SkillMode = SkillType.World;
		}
		
		m_activeMenu = menu.gameObject;
		
		menu.OnUsed += (skill) =>
		{
			UseSkill(activePlayer, skill, activePlayer.TotalLevel, activePlayer, string.Format("{0} used {1}", activePlayer.Name, skill.Name),
			         string.Format("{0} used {1} on ", activePlayer.Name, skill.Name) + "{0}", null, null);
		};
		menu.OnCancel += ()=> { Mode = PlayerHudMode.Default; };
	}
	
	/// <summary>
	/// Items pass a null owner, so UseSkill skips PreExecute and asks targeting for null. The item
	/// leaves the inventory through the execute callback, so cancelling a target choice keeps it.
	/// </summary>
	private void SetItemSelectionMode(Creature activePlayer) {
		Mode = PlayerHudMode.Item;
		
		BattleItemUI menu = Instantiate(ItemMenu) as BattleItemUI;
		menu.Executor = activePlayer as Character;
		menu.AllowAutoHeal = true;
		if (Game.CurrentMode == GameMode.Adventure) {
			menu.ItemFilter = SkillType.Adventure;
		} else {
			menu.ItemFilter = SkillType.World;
		}
		
		m_activeMenu = menu.gameObject;
		
		menu.OnUsed += (item) =>
		{
			UsableItem usable = (UsableItem)item;
			Skill skill = usable.Skill;
			UseSkill(activePlayer, skill, usable.SkillLevel, null, string.Format("{0} used {1}", activePlayer.Name, usable.BaseName),
			         string.Format("{0} used {1} on ", activePlayer.Name, usable.BaseName) + "{0}", delegate() {
								Game.Inventory.Remove(usable);
							 }, null);
		};
		menu.OnCancel += ()=> { Mode = PlayerHudMode.Default; };
	}
	
	/* ACTUAL GAMEPLAY */
	
	public void ActivateObjects() {
		// Every object under the dungeon gets the player's grid position; objects without a
		// PlayerActivateObject handler are ignored.
		Point pt = GetComponent<GridTransform>().Position;
		
		// Notify objects at the player's position
		Dungeon.Instance.BroadcastMessage("PlayerActivateObject", pt, SendMessageOptions.DontRequireReceiver);				
	}
	
    /// <summary>
    /// Broadcast with no argument; objects without a PlayerCollectClutter handler are ignored.
    /// </summary>
    private void CollectClutter() {        
        Dungeon.Instance.BroadcastMessage("PlayerCollectClutter", SendMessageOptions.DontRequireReceiver);				
    }
}
