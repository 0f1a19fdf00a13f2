/*
 * Draws the automap for the player's current dungeon floor and lets the player pick a visited cell
 * to walk to. Each OnGUI pass draws cell icons whose wall and door bits index a shared 4096-entry
 * icon table. It then draws special cells, switches, the flashing player marker, and monsters when
 * detection applies. Cells count only if visited and outside an enabled jammer's range, unless
 * ShowAll is set. In Auto Move mode the cell under the pointer is path-found over an ExploredMap
 * of visited cells. A click turns that path into actions for the PlayerController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MapUI : MonoBehaviour {
	public Color SwitchOn = Color.green;
	public Color SwitchOff = Color.red;
	public Texture Background;
	public float BackgroundWidth;
	public float BackgroundHeight;

	public bool ShowAll;
	public bool ShowMonsters;
	public float FlashRate;
	public TextureAtlas MapIcons;
	public Rect MapRect;
	public float MapIconSpacing;

	public GridTransform PlayerTransform;

	Dungeon m_dungeon;
	BlockGridManager m_grid;
	MissionManager m_missions;

	MapMode m_mode;
	int m_pointIcon;
	int[] m_iconMapping;
	int[] m_playerIcons;
	int m_floorDownArrow;
	int m_floorUpArrow;
	int m_teleporter;
	int m_object;
	int m_dot;

	/// <summary>
	/// Atlas indices of the switch icons in north, east, south, west order, indexed by the switch's
	/// direction value.
	/// </summary>
	int[] m_switches;

	/// <summary>
	/// Entry i holds the atlas index of the icon named mapicon_ followed by i as four digits. The
	/// 4096 entries cover three 4-bit masks.
	/// </summary>
	public static int[] s_iconMapping;

	enum MapMode {
		Default,
		MoveTo
	}

	void Awake() {
		// Built only by the first instance to wake; later instances reuse the table without
		// reading their own atlas.
		if (s_iconMapping == null) {
			s_iconMapping = new int[4096];

			for(int i = 0; i < s_iconMapping.Length; i++) {
				string iconName = String.Format("mapicon_{0:0000}",i);
				s_iconMapping[i] = MapIcons.FindIndex(iconName);
			}
		}
	}

	ButtonInfo m_moveButton;
	ButtonInfo m_completedButton;

	// Use this for initialization
	void Start () {
		m_missions = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
		m_dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		m_grid = GameObject.Find("Dungeon").GetComponent<BlockGridManager>();

		m_iconMapping = s_iconMapping;

		m_pointIcon = MapIcons.FindIndex("player");
		m_playerIcons = new int [] {
			MapIcons.FindIndex("player_north"),
			MapIcons.FindIndex("player_east"),
			MapIcons.FindIndex("player_south"),
			MapIcons.FindIndex("player_west"),
		};

		m_floorDownArrow = MapIcons.FindIndex("exit");
		m_floorUpArrow = MapIcons.FindIndex("entrance");
		m_teleporter = MapIcons.FindIndex("teleporter");
		m_object = MapIcons.FindIndex("object");
		m_dot = MapIcons.FindIndex("dot");

		m_switches = new int[] { 
			MapIcons.FindIndex("switch_n"),
			MapIcons.FindIndex("switch_e"),
			MapIcons.FindIndex("switch_s"),
			MapIcons.FindIndex("switch_w")
		};

		m_completedButton = GameUI.CreateButtonInfo("Exit Dungeon", IconTypes.World);
		m_moveButton = GameUI.CreateButtonInfo("Auto Move", IconTypes.Move);
	}

	/// <summary>
	/// Time the map was last enabled; background clicks in the first 0.25 seconds after it do not
	/// close the map.
	/// </summary>
	float m_openTime;
	ExploredMap m_exploredMap;
	WorldPath m_currentPath;

	void OnEnable() {
		m_openTime = Time.time;
	}

	/// <summary>
	/// A point is jammed when any enabled jammer shares its tower floor and both the X and Y
	/// distances are strictly below the jammer's Range. With Range 3 and a jammer at (10,10),
	/// (12,8) is jammed but (13,10) is not.
	/// </summary>
	bool IsJammed(Point gp) {

		foreach(MapJammer j in Dungeon.Instance.Jammers) {
			if (!j.enabled) {
				continue;
			}

			Point jPos = j.GetComponent<GridTransform>().Position;
			if(Dungeon.Instance.GetTowerFloorIndex(gp) == Dungeon.Instance.GetTowerFloorIndex(jPos) && 
			   Mathf.Abs(jPos.X - gp.X) < j.Range && Mathf.Abs(jPos.Y-gp.Y) < j.Range) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Draws an atlas icon at a floor-local cell. A map smaller than 16 cells is centred by padding
	/// half the missing cells: Width 12 with spacing 8 gives an x padding of (16-12)*8/2 = 16. An
	/// index of -1 draws nothing.
	/// </summary>
	void DrawIcon(int index, Point p) {
		
		if (index == -1) {
			return;
		}
		
		float yPaddingSpaces = ((16 - m_dungeon.Height));
		float yPadding = yPaddingSpaces * MapIconSpacing / 2f;
		
		float xPaddingSpaces = ((16 - m_dungeon.Width));
		float xPadding = xPaddingSpaces * MapIconSpacing / 2f;
		
		TextureAtlasEntry mapIcon = MapIcons.Entries[index];
		Rect r = new Rect(xPadding + MapRect.x + p.X * MapIconSpacing, 
		                  yPadding + MapRect.y + p.Y * MapIconSpacing, mapIcon.Rect.width, mapIcon.Rect.height );
		GUI.DrawTextureWithTexCoords(r, MapIcons.Texture, mapIcon.UvRect);
		
	}

	void OnGUI() {
		GameUI.Setup();
		GridTransform playerTransform = PlayerTransform;

		int towerId = m_dungeon.GetTowerIndex(playerTransform.Position);
		int floorId = m_dungeon.GetFloorIndex(playerTransform.Position);

		Rect backgroundRect = GameUI.CenterRect(BackgroundWidth, BackgroundHeight);
		GUI.DrawTexture(backgroundRect, Background);

		int width =  m_dungeon.Width;
		int height = m_dungeon.Height;

		Point playerPos = playerTransform.Position;

		DungeonGenerator.Map map = m_dungeon.GetFloor(playerPos);

		foreach(Point location in map.CellLocations) {
			// Global coordinates lay floors out in a grid: one column per tower, one row per
			// floor, one spare cell between, with y flipped. With width and height 10, tower 1,
			// floor 2, local (3,4) becomes (11+3, 22+10-4-1) = (14,27).
			Point p = new Point(towerId * (width + 1) + location.X, floorId * (height + 1) + height-location.Y-1);
			
			if (!ShowAll) {
				if (!m_grid.HasVisited(p)) {
					continue;
				}
				
				if (IsJammed(p)) {
					continue;
				}
			}
			
			DungeonGenerator.Cell c = map[location];
			int wallMask = 15;
			
			int open = 0;
			int opened = 0;
			
			// The mask named open collects closed doors and opened collects open ones. Secret
			// doors count only once they are open.
			if (c.Doors != 0) {
				foreach(GridTransform door in m_dungeon.Doors) {
					
					MovingDoor d = door.GetComponent<MovingDoor>();
					
					if (d.IsSecret && !d.IsOpen) {
						continue;
					}
					
					Point ip = door.Position;
					
					GridDirection compareDir;
					// compareDir is the door's direction advanced by 1 (East and unlisted values)
					// or by 3 (North, South), modulo 4. a1 is the cell one step that way from the
					// door.
					switch(door.Direction) {
					default:
					case GridDirection.East:
						compareDir = (GridDirection)((((int)door.Direction) + 1) % 4);
						break;
					case GridDirection.North:
					case GridDirection.South:
						compareDir = (GridDirection)((((int)door.Direction) + 3) % 4);
						break;
					}
					
					Point a1 = GridTransform.DirectionToPoint(compareDir) + ip;
					for(int i = 0; i < 4; i++) {
						if ((c.Doors & (1 << i)) != 0) {
							Point g2 = p;
							DungeonGenerator.Direction dir = (DungeonGenerator.Direction)i;
							
							// East and West bits are swapped before the neighbour is taken; North
							// and South are used as they are.
							switch(dir) {
							case DungeonGenerator.Direction.East:
							case DungeonGenerator.Direction.West:
								dir = DungeonGenerator.Map.GetOppositeDirection(dir);
								break;
							}
							
							Point a2 = map.MoveTo(p, DungeonGenerator.Map.GetOppositeDirection(dir));
							// Door bit i matches when the door's two cells equal this cell and its
							// neighbour a2, in either order.
							if (((ip == g2 && a1 == a2)) || ((a1 == g2 && ip == a2))) {
								if (d.IsOpen) {
									opened |= (1 << i);
								} else {
									open |= (1 << i);
								}
							}
						}
					}
				}
			}
			
			// Walls with door sides removed fill bits 0-3, closed doors bits 4-7 and opened doors
			// bits 8-11. Walls 1011 with a closed door at bit 1 give (11 & ~2) = 9, plus 2<<4 =
			// 32, so icon 41 (mapicon_0041).
			int idx = (c.Walls & ~(open | opened) & 15) & wallMask;
			idx += (open & wallMask) << 4;
			idx += (opened & wallMask) << 8;
			
			DrawIcon(m_iconMapping[idx], location);
		}

		// Special cells are skipped when jammed and are drawn only when visited, even with ShowAll
		// set.
		foreach(DungeonGenerator.SpecialCell sc in map.SpecialCells) {
			Point p = sc.Location;
			Point gp = new Point(towerId * (width + 1) + p.X, floorId * (height + 1) + height-p.Y-1);
			
			if (IsJammed(gp)) {
				continue;
			}
			
			int icon = -1;
			// Entrance and exit swap arrow icons when the style's floorsGoDown is set.
			if (sc.Type == DungeonGenerator.SpecialCellType.Entrance) {
				if (Dungeon.Instance.Style.Settings.floorsGoDown) {
					icon = m_floorUpArrow;
				}
				else {
					icon = m_floorDownArrow;
				}
			} else if (sc.Type == DungeonGenerator.SpecialCellType.Exit) {
				if (Dungeon.Instance.Style.Settings.floorsGoDown) {
					icon = m_floorDownArrow;
				}
				else {
					icon = m_floorUpArrow;
				}
			} else if (sc.Type == DungeonGenerator.SpecialCellType.Teleporter) {
				icon = m_teleporter;
			} else if (sc.Type == DungeonGenerator.SpecialCellType.Misc) {
				// Misc cells show an icon only while an item is found in them.
				if (m_grid.FindObjects(gp, GameManager.Layers.AnyItemMask).Count > 0) {
					icon = m_object;
				}
			}

			if (icon != -1 && m_grid.HasVisited(new Point(towerId * (width + 1) + p.X, floorId * (height + 1) + height-p.Y-1))) {
				DrawIcon(icon, p);
			}
		}

		// draw switches
		Transform dynamicObjects = m_dungeon.GetDynamicObjects(m_dungeon.GetTowerFloorIndex(playerPos));
		Switch[] switches = dynamicObjects.GetComponentsInChildren<Switch>();
		// World positions are shifted by a per-direction offset before truncating to a cell:
		// south-facing switches get 0.6 on z, west-facing ones 0.6 on x.
		Vector2[] offsets = new Vector2[] {
			new Vector2(0, 0),					// GridDirection.North = 0,
			new Vector2(0, 0),					// GridDirection.East = 1,
			new Vector2(0, 0.6f),				// GridDirection.South = 2,
			new Vector2(.6f, 0),				// GridDirection.West = 3,
		};

		foreach(Switch sw in switches) {
			    
			Vector3 pos = sw.transform.position;
			Vector2 offset = offsets[(int)sw.Dir];
			Point gp = new Point((int)(pos.x + offset.x), (int)(pos.z + offset.y));
			if (!m_grid.HasVisited(gp) || IsJammed(gp)) {
				continue;
			}

			Point p = m_dungeon.WorldToFloor(gp);
			// WorldToFloor gives floor-local coordinates; y is then flipped as for the cell icons.
			Point p2 = new Point(p.X, height - p.Y - 1);

			GUI.color = sw.State ? SwitchOn : SwitchOff ;
			DrawIcon(m_switches[(int)sw.Dir], p2);
		}


		Point point = playerTransform.Position;
		// Direction values 1 and 3 swap icons, while 0 and 2 keep theirs.
		int[] ids = new int[] { 0, 3, 2, 1 };
		int direction = ids[(int)playerTransform.Direction];
		int icon2 = m_playerIcons[direction];
		
		// The player marker pulses green with alpha |sin(time * FlashRate)|.
		GUI.color = new Color(0, 1, 0, Mathf.Abs(Mathf.Sin(Time.time * FlashRate)));
		DrawIcon(icon2, new Point(point.X % (width + 1), floorId * (height + 1) + height-point.Y-1));
		GUI.color = Color.white;

		PartyComponent pc = playerTransform.GetComponent<PartyComponent>();
		// Monsters are shown if ShowMonsters is set or any living member has a skill named Detect
		// Monsters.
		Creature scout = pc.Party.LivingMembers.FirstOrDefault(c => c.Skills.Find( s => s.Name == "Detect Monsters") != null);

		if (ShowMonsters || scout != null) {
			Transform monsters = m_dungeon.GetMonsters(m_dungeon.GetTowerFloorIndex(playerTransform.Position));
			foreach(Transform monster in monsters) {
				Point gp = monster.GetComponent<GridTransform>().Position;
				GUI.color = new Color(1,0,0,Mathf.Abs(Mathf.Sin(Time.time + gp.X + gp.Y * FlashRate)));
				DrawIcon(m_pointIcon, new Point(gp.X % (width + 1), floorId * (height + 1) + height-gp.Y-1));
			}
			
			GUI.color = Color.white;
		}

		Rect missionRect = new Rect(MapRect.x-20, MapRect.y-20, backgroundRect.width, 60);
		GameUI.Label(missionRect, m_missions.GetMissionText());

		// With the mission complete, the pulsing exit button leaves the dungeon and the rest of
		// this pass is skipped.
		if (m_missions.m_missionComplete && GameUI.Button(MapRect.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing, MapRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing, m_completedButton, GameUI.ButtonOptions.Pulse)) {
			m_missions.ExitDungeon();
			return;
		}

		if (m_mode == MapMode.MoveTo) {
			if (GameUI.Button(MapRect.x - GameUI.ButtonWidth - GameUI.ButtonSpacing, MapRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.CancelButton)) {
				m_mode = MapMode.Default;
				m_currentPath = null;
			}
		} else {
			// Entering Auto Move snapshots the visited, unjammed floor-local cells into the
			// ExploredMap used for paths until the mode ends.
			if (GameUI.Button(MapRect.x - GameUI.ButtonWidth - GameUI.ButtonSpacing, MapRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing, m_moveButton)) {
				m_mode = MapMode.MoveTo;
				
				List<Point> points = new List<Point>();
				foreach(Point p in map.CellLocations) {
					Point gp = new Point(towerId * (width + 1) + p.X, floorId * (height + 1) + height-p.Y-1);
					
					if (!m_grid.HasVisited(gp)) {
						continue;
					}
					
					if (IsJammed(gp)) {
						continue;
					}
					
					points.Add(p);
				}
				
				m_exploredMap = new ExploredMap(floorId, towerId, points);
			}
		}

		if (m_mode == MapMode.MoveTo) {

			Vector2 pos = GameUI.MousePosition;

			// Inverts DrawIcon's placement to turn the pointer position into a floor-local cell;
			// the int cast truncates toward zero.
			float pxn = (pos.x - MapRect.x) - ((16 - m_dungeon.Width)) * MapIconSpacing / 2f;
			float pyn = (pos.y - ((16 - m_dungeon.Height)) * MapIconSpacing / 2f) - MapRect.y;
			int px = (int)(pxn / MapIconSpacing);
			int py = (int)(pyn / MapIconSpacing);

			Point cp = new Point(playerTransform.Position.X % (width + 1), floorId * (height + 1) + height-playerTransform.Position.Y-1);

			Point t = new Point(px, py);
			// The path is replaced every frame, so the in-place flip below acts on each newly
			// found path.
			m_currentPath = m_exploredMap.FindPath(cp, t);
			if (m_currentPath != null) {
				GUI.color = new Color(1, 1, 0, 0.5f);
				foreach(Point p in m_currentPath.Path) {
					DrawIcon(m_dot, p);
				}
				GUI.color = Color.white;
			}
			if (m_currentPath != null) {
				// After drawing, the start and path points are moved to y = height - y, the form
				// CreateActionsFromPath uses.
				cp = new Point(cp.X, height - cp.Y);
				for (int i = 0; i < m_currentPath.Path.Count; i++) {
					m_currentPath.Path[i] = new Point(m_currentPath.Path[i].X, height - m_currentPath.Path[i].Y);
				}
			}

			if (GameUI.GetMouseButtonUp(0) && m_currentPath != null) {
				// A path with fewer than two points makes no actions, but the map still closes.
				if (m_currentPath.Path.Count > 1) {
					
					List<UserAction> actions = CreateActionsFromPath(cp, playerTransform.Direction, m_currentPath, m_exploredMap);
					
					GetComponent<PlayerController>().SetActions(actions);
					
					TurnManager.Instance.UserActed();
				}
				
				m_mode = MapMode.Default;
				enabled = false;
				m_currentPath = null;
			}
		}
		else if ((Time.time - m_openTime) > 0.25f && backgroundRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0)) {
			enabled = false;
		}

		if (GameUI.KeyPressed(KeyCommand.Cancel)) {
			m_mode = MapMode.Default;
			enabled = false;
			m_currentPath = null;
		}
	}

	/// <summary>
	/// Walks the path from index 1, comparing each point with the last position to get the needed
	/// facing. Direction + 1 adds a turn of 1, direction + 3 a turn of -1, and any other difference
	/// two turns of 1. A default action is then added for the step. From North (0), East needs one
	/// turn of 1, West one of -1 and South two.
	/// </summary>
	List<UserAction> CreateActionsFromPath(Point curPos, GridDirection curDir, WorldPath path, ExploredMap exploredMap) {
		List<UserAction> actions = new List<UserAction>();

		int height = m_dungeon.Height;

		for(int i = 1; i < path.Path.Count; i++) {
			Point pp = path.Path[i];
			Point lcp = new Point(curPos.X, height - curPos.Y);
			Point op2;
			// On a teleporter cell past the first step, an Idle action is added first when the
			// point two back and the next point are both direct neighbours of it.
			if (exploredMap.TeleporterPoints.TryGetValue(lcp, out op2) && i > 1) {
				Debug.LogWarning("Moving from teleporter " + curPos + " - " + lcp);

				// check if we were teleported from or to
				List<Point> ps = exploredMap.DirectNeighbours(lcp);
				Point v = path.Path[i-2];
				Point p1 = new Point(v.X, height - v.Y);
				Point p2 = new Point(pp.X, height - pp.Y);

				if (ps.Contains(p1) && ps.Contains(p2)) {
					Debug.LogWarning("Moving from teleporter   " + curPos + " to " + pp + " : Pass");
					Debug.LogWarning("Moving from teleporter G " + lcp + " to " + p2 + " : Pass");
					actions.Add(new UserAction() { action = UserActions.Idle });
				}
			}

			GridDirection neededDir = GridTransform.PointToDirection(pp - curPos);

			if ((int)neededDir == ((int)curDir + 1) % 4) {
				actions.Add(new UserAction() {  action = UserActions.Turn, rotation = 1});
			} else if ((int)neededDir == ((int)curDir + 3) % 4) {
				actions.Add(new UserAction() {  action = UserActions.Turn, rotation = -1});
				// This update serves only the check below; curDir is set to neededDir after every
				// step anyway.
				curDir = (GridDirection)(((int)curDir - 1 + 4) % 4);

				if (curDir != neededDir) {
					Debug.LogWarning(String.Format("{0} != {1}", curDir, neededDir));
				}
			}
			else if (neededDir != curDir) {
				actions.Add(new UserAction() {  action = UserActions.Turn, rotation = 1});
				actions.Add(new UserAction() {  action = UserActions.Turn, rotation = 1});
			}

			actions.Add(new UserAction());
			curDir = neededDir;
			curPos = pp;
		}

		return actions;
	}
}
