/*
 * Builds, saves, reloads and debug-draws a grid dungeon made of several towers of stacked floors,
 * as a Unity component. BuildDungeon generates one Map per tower and floor. It reseeds the shared
 * MyRandom before each phase so geometry, dynamic objects and monsters follow per-floor seeds,
 * then pairs and locks staircases and activates the floors that hold players. All floors share one
 * world grid: tower i is shifted i * (Width + 1) in x, floor j is shifted j * (Height + 1) in z,
 * and map row y becomes z = Height - 1 - y. LoadDungeon regenerates geometry from Seed and reads
 * everything else that SaveDungeon wrote.
 */
using DungeonGenerator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using UnityEngine;

public class Dungeon : MonoBehaviour
{
	/// <summary>
	/// Current generator version. BuildDungeon copies it into Version, while LoadDungeon replaces
	/// Version with the saved value (0 when the attribute is absent), so GenerateMap regenerates
	/// floors with the version they were saved under.
	/// </summary>
	public static int DungeonVersion = 3;

	public int Version = DungeonVersion;
	/// <summary>
	/// Size of one floor in cells. With SettingsFromStyle, BuildDungeon overwrites these with
	/// random draws, and LoadDungeon always overwrites them from the save.
	/// </summary>
	public int Width = 16;
	public int Height = 16;
	/// <summary>
	/// Includes a boss or treasure floor: BuildDungeon adds one to the drawn count when the mission
	/// has either, so that floor is always index NumFloors - 1.
	/// </summary>
	public int NumFloors = 1;
	public int NumTowers = 1;

	public DungeonStyle Style;
	public DungeonMission Mission;
	/// <summary>
	/// When true, CreateDungeon takes the tower count from the style and BuildDungeon draws Width,
	/// Height and NumFloors from the style's ranges; otherwise the inspector values are used as
	/// they are.
	/// </summary>
	public bool SettingsFromStyle = true;
	/// <summary>
	/// Consulted only by BuildDungeon; LoadDungeon always runs SetActiveFloors.
	/// </summary>
	public bool ActivateFloors = true;

	public Transform PlayerSpawner;
	public Transform MonsterParty;
	public Transform BossMonsterParty;
	public Transform TreasureSmall;
	public Transform TreasureMedium;
	public Transform TreasureLarge;
	public Transform TombstoneTemplate;
	public Transform TeleporterTemplate;

	/// <summary>
	/// One entry per tower and floor, at index tower * NumFloors + floor. With a boss or treasure
	/// floor, every tower's top slot holds the same Map object built for tower 0, so IndexOf on
	/// that map returns tower 0's slot.
	/// </summary>
	List<DungeonGenerator.Map> m_floors;
	/// <summary>
	/// Parallel to m_floors. Each floor transform gets StaticObjects, DynamicObjects and Monsters
	/// children, which the lookup, save and activation methods find by name.
	/// </summary>
	List<Transform> m_floorTransforms;
	List<Transform> m_players;
	/// <summary>
	/// Staircases placed on Exit cells, in creation order; m_stairsDown holds those placed on
	/// Entrance cells of floors above 0. The names follow that role, not the prefab: floorsGoDown
	/// swaps which prefab each list receives.
	/// </summary>
	List<Transform> m_stairsUp;
	List<Transform> m_stairsDown;
	/// <summary>
	/// Parallel to m_stairsUp: entry k is the m_stairsDown index that up staircase k leads to.
	/// LockStairs reads it to lock both ends of a staircase.
	/// </summary>
	List<int> m_stairPairs;

	/// <summary>
	/// Set in Awake to the most recently awakened component.
	/// </summary>
	public static Dungeon Instance { get; private set; }
	public List<Transform> Players { get { return m_players; } }

	public int Seed;
	public int Level;
	public Point WorldPosition;
	public DungeonHistory History = new DungeonHistory();
	public DungeonTreasure Treasure;

	#region Gizmos
	public bool ShowPaths;
	public bool ShowGraph;
	public bool ShowCells;
	public bool ShowCaps;
	public bool ShowCorners;
	public bool ShowCollapse;
	public bool ShowGraphCollapse;
	public bool ShowCollapsePoints;
	public bool ShowCuttableDoors;
	public bool ShowBridges;
	public bool ShowLocks;
	public bool ShowJumps;

	public Vector3 [] GizmoDirectionOffsets;
	#endregion

	#region Walls
	public List<MapJammer> Jammers;
	public List<GridTransform> SecretDoors;
	public List<GridTransform> Doors;

	#endregion

	#region Gizmos
	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Places a graph node at the centroid of its cells, with the map row flipped to world z, and
	/// lifts it 0.1 per cell so larger collapsed nodes float higher. Example: cells (2,3) and (4,3)
	/// with Height 16 give x 3, z 12 and y 0.5 + 0.2 + 1 = 1.7.
	/// </summary>
	Vector3 GetCollpasedNodePosition(MapGraph.MapNode node)
	{
		float h = Height;
		Point sumPt = node.Points[0];
		for (int i = 1; i < node.Points.Count; i++)
		{
			sumPt = sumPt + node.Points[i];
		}

		Vector3 p = new Vector3((float)sumPt.X / node.Points.Count, 0.5f + node.Points.Count * 0.1f + 1, h - 1 - (float)sumPt.Y / node.Points.Count);
		return p;
	}

	/// <summary>
	/// Same centroid placement with a lift of 0.05 per cell, so a two-cell node sits at y 1.6.
	/// Callers add the floor offset themselves.
	/// </summary>
	Vector3 GetNodePosition(MapGraph.MapNode node)
	{
		float h = Height;
		Point sumPt = node.Points[0];
		for (int i = 1; i < node.Points.Count; i++)
		{
			sumPt = sumPt + node.Points[i];
		}

		Vector3 p = new Vector3((float)sumPt.X / node.Points.Count, 0.5f + node.Points.Count * 0.05f + 1, h - 1 - (float)sumPt.Y / node.Points.Count);
		return p;
	}

	/// <summary>
	/// Draws each node as a wire sphere coloured by type, with door spheres twice as large and open
	/// nodes at half size, plus lines to its neighbours. The floor offset comes from the map's
	/// position in m_floors: index / NumFloors is the tower and index % NumFloors is the floor.
	/// </summary>
	void DrawGraphNodes(DungeonGenerator.Map map, List<MapGraph.MapNode> nodes)
	{
		int floorIndex = m_floors.IndexOf(map);
		Vector3 floorOffset = GetFloorOffset(floorIndex / NumFloors, floorIndex % NumFloors);

		foreach (MapGraph.MapNode node in nodes)
		{
			Vector3 p0 = GetNodePosition(node);
			float r = 0.25f;
			switch (node.Type)
			{
				case MapGraph.MapNodeType.Start:
					{
						Gizmos.color = Color.green;
						break;
					}
				case MapGraph.MapNodeType.End:
					{
						Gizmos.color = Color.cyan;
						break;
					}
				case MapGraph.MapNodeType.Door:
					{
						Gizmos.color = Color.red;
						r = 0.5f;
						break;
					}
				case MapGraph.MapNodeType.Room:
					{
						Gizmos.color = Color.blue;
						break;
					}
				case MapGraph.MapNodeType.Teleporter:
					{
						Gizmos.color = new Color(1f, 0.5f, 0f, 1f);
						break;
					}
				default:
					{
						Gizmos.color = Color.white;
						break;
					}
			}
			if (map.Graph.OpenNodes.Contains(node))
			{
				r *= 0.5f;
			}

			Gizmos.DrawWireSphere(p0 + floorOffset, r);

			float i = 0f;
			foreach (MapGraph.MapNode edge in node.Edges)
			{
				Vector3 p1 = GetNodePosition(edge);
				Gizmos.DrawLine(p0 + floorOffset, p1 + floorOffset);
				i = i + 0.1f;
			}
			
			// Teleport-location nodes get a small orange sphere inside their type sphere.
			if (node.TeleportLocation)
			{
				Gizmos.color = new Color(1f, 0.5f, 0f, 1f);
				Gizmos.DrawWireSphere(p0 + floorOffset, r * 0.25f);
			}

			// The last entry of OpenNodes is highlighted in yellow at its Position rather than at
			// its centroid.
			MapGraph.MapNode current = map.Graph.OpenNodes.LastOrDefault();
			if (current != null)
			{
				Vector3 pt = new Vector3(current.Position.X, 0.5f, Height - 1 - current.Position.Y) + floorOffset;
				Gizmos.color = Color.yellow;
				Gizmos.DrawWireSphere(pt, 0.5f);
			}
		}
	}

	/// <summary>
	/// Depth-first walk from node that draws every node reachable over Edges exactly once. visited
	/// is created on the first call and shared by the recursive calls, so cycles stop the walk.
	/// Recursion depth grows with the longest path explored.
	/// </summary>
	void DrawGraph(DungeonGenerator.Map map, MapGraph.MapNode node, Dictionary<MapGraph.MapNode, bool> visited)
	{
		if (visited == null)
		{
			visited = new Dictionary<MapGraph.MapNode, bool>();
		}
		int floorIndex = m_floors.IndexOf(map);
		Vector3 floorOffset = GetFloorOffset(floorIndex / NumFloors, floorIndex % NumFloors);

		Vector3 p0 = GetNodePosition(node);
		visited[node] = true;
		float r = 0.25f;
		switch (node.Type)
		{
			case MapGraph.MapNodeType.Start:
				{
					Gizmos.color = Color.green;
					break;
				}
			case MapGraph.MapNodeType.End:
				{
					Gizmos.color = Color.cyan;
					break;
				}
			case MapGraph.MapNodeType.Door:
				{
					Gizmos.color = Color.red;
					break;
				}
			case MapGraph.MapNodeType.Room:
				{
					Gizmos.color = Color.blue;
					break;
				}
			case MapGraph.MapNodeType.Teleporter:
				{
					Gizmos.color = new Color(1f,0.5f,0f,1f);
					break;
				}
			default:
				{
					Gizmos.color = Color.white;
					break;
				}
		}
		Gizmos.DrawWireSphere(p0 + floorOffset, r);

		float j = 0f;
		foreach (MapGraph.MapNode edge in node.Edges)
		{
			Vector3 p1 = GetNodePosition(edge);
			Gizmos.DrawLine(p0 + floorOffset, p1 + floorOffset);
			j = j + 0.1f;
		}

		// Yellow marks the last open node and magenta marks the graph's current node. A node that
		// is both ends up magenta because that sphere is drawn second.
		MapGraph.MapNode current = map.Graph.OpenNodes.LastOrDefault();
		if (node == current)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(p0 + floorOffset, 0.5f);
		}
		if (node == map.Graph.m_currentNode)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(p0 + floorOffset, 0.5f);
		}
		foreach (MapGraph.MapNode edge in node.Edges)
		{
			if (!visited.ContainsKey(edge))
			{
				DrawGraph(map, edge, visited);
			}
		}
	}

	/// <summary>
	/// Draws lines from a node's raised centroid down to each of its cells at y 0.5, showing which
	/// cells a collapsed node covers. End nodes have no case here and are drawn white.
	/// </summary>
	void DrawCollapsedNodePoint(MapGraph.MapNode node, Vector3 floorOffset)
	{
		Color color = Color.white;
		switch (node.Type)
		{
			case MapGraph.MapNodeType.Start:
				{
					color = Color.green;
					break;
				}
			case MapGraph.MapNodeType.Door:
				{
					color = Color.red;
					break;
				}
			case MapGraph.MapNodeType.Room:
				{
					color = Color.blue;
					break;
				}
			case MapGraph.MapNodeType.Teleporter:
				{
					color = new Color(1f, 0.5f, 0f, 1f);
					break;
				}
			default:
				{
					color = Color.white;
					break;
				}
		}


		Gizmos.color = color;

		Vector3 pt0 = GetCollpasedNodePosition(node);
		for (int i = 0; i < node.Points.Count; i++)
		{
			Vector3 pt1 = new Vector3(node.Points[i].X, 0.5f, Height - 1 - node.Points[i].Y);
			Gizmos.DrawLine(pt0 + floorOffset, pt1 + floorOffset);
		}
	}

	/// <summary>
	/// Matches switches to moving doors and staircases only by equal TriggerId, searching all
	/// children of the dungeon, and draws a line for each match.
	/// </summary>
	void DrawLockKey()
	{
		Switch[] switches = gameObject.GetComponentsInChildren<Switch>();
		MovingDoor[] doors = gameObject.GetComponentsInChildren<MovingDoor>();
		Staircase[] points = gameObject.GetComponentsInChildren<Staircase>();

		foreach (Switch s in switches)
		{
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(s.transform.position, 0.25f);
			int trigger = s.TriggerId;
			foreach (MovingDoor d in doors)
			{
				if (d.TriggerId == trigger)
				{
					Gizmos.DrawLine(s.transform.position, d.transform.position);
				}
			}

			foreach (Staircase p in points)
			{
				Gizmos.color = Color.magenta;
				if (p.TriggerId == trigger)
				{
					Gizmos.DrawLine(s.transform.position, p.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// A staircase whose destination lies at greater z leads to a higher floor index, because
	/// floors stack along z. Those are drawn green and lower, the others red and higher, so the two
	/// directions appear at different heights.
	/// </summary>
	void DrawJumps()
	{
		Staircase[] stairs = gameObject.GetComponentsInChildren<Staircase>();
		foreach (Staircase s in stairs)
		{
			bool downStairs = s.Destination.z > s.transform.position.z;
			Vector3 offset = downStairs ? new Vector3(0, 0.5f, 0) : new Vector3(0, 1, 0);

            Gizmos.color = downStairs ? Color.green : Color.red;
            Gizmos.DrawWireSphere(offset + s.transform.position, 0.25f);
            Gizmos.DrawWireSphere(offset + s.Destination, 0.25f);
            Gizmos.DrawLine(offset + s.transform.position, offset + s.Destination);
        }

		// Teleporters are drawn in yellow, from a low point at the source to a higher point at the
		// destination.
		Teleporter[] teleports = gameObject.GetComponentsInChildren<Teleporter>();
		foreach (Teleporter t in teleports)
		{
			Vector3 o0 = new Vector3(0, 0.25f, 0);
			Vector3 o1 = new Vector3(0, 0.75f, 0);

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(o0 + t.transform.position, 0.25f);
			Gizmos.DrawWireSphere(o1 + t.Destination, 0.25f);
			Gizmos.DrawLine(o0 + t.transform.position, o1 + t.Destination);
		}
	}
	#endregion

	/// <summary>
	/// Each Show flag is checked independently. Every one also requires m_floors, which is private
	/// and not serialized by Unity, so nothing is drawn until a build or load has run since the
	/// last script reload.
	/// </summary>
	void OnDrawGizmos()
	{
		if (ShowGraph && (m_floors != null))
		{
			foreach (DungeonGenerator.Map map in m_floors)
			{
				if (map.Graph == null)
				{
					continue;
				}

				DrawGraphNodes(map, map.Graph.Nodes);
			}
		}

		if (ShowGraphCollapse && (m_floors != null))
		{
			foreach (DungeonGenerator.Map map in m_floors)
			{
				if (map.Graph == null)
				{
					continue;
				}

				DrawGraphNodes(map, map.Graph.CollapsedNodes);
			}
		}

		if (ShowCollapse && (m_floors != null))
		{
			foreach (DungeonGenerator.Map map in m_floors)
			{
				if (map.Graph == null)
				{
					continue;
				}

				// The collapse view starts from the first collapsed node, or from m_currentNode
				// when the collapsed list is empty.
				MapGraph.MapNode root = map.Graph.CollapsedNodes.Count > 0 ? map.Graph.CollapsedNodes[0] : map.Graph.m_currentNode;
				if (root != null)
				{
					DrawGraph(map, root, null);
				}
			}
		}

		if (ShowCollapsePoints && (m_floors != null))
		{
			foreach (DungeonGenerator.Map map in m_floors)
			{
				int floorIndex = m_floors.IndexOf(map);
				Vector3 floorOffset = GetFloorOffset(floorIndex / NumFloors, floorIndex % NumFloors);

				if (map.Graph == null)
				{
					continue;
				}

				foreach (MapGraph.MapNode node in map.Graph.CollapsedNodes)
				{
					DrawCollapsedNodePoint(node,floorOffset);
				}

				if (map.Graph.m_currentNode != null)
				{
					DrawCollapsedNodePoint(map.Graph.m_currentNode,floorOffset);
				}
			}
		}

		if (ShowLocks && (m_floors != null))
		{
			DrawLockKey();
		}

		if (ShowJumps && (m_floors != null))
		{
			DrawJumps();
		}

        if (ShowBridges && (m_floors != null))
        {
            foreach (DungeonGenerator.Map map in m_floors)
            {
                if (map.Graph == null)
                {
                    continue;
                }

                int floorIndex = m_floors.IndexOf(map);
                Vector3 floorOffset = GetFloorOffset(floorIndex / NumFloors, floorIndex % NumFloors);

                // Nodes returned by FindBridges get small magenta spheres and the m_allBridges
                // edges get magenta lines. MainPath is drawn as a higher yellow polyline, with a
                // sphere on each path node that is also a bridge node.
                List<MapGraph.MapNode> bridges = map.Graph.FindBridges();
                foreach (MapGraph.MapNode node in bridges)
                {
                    Vector3 p0 = GetNodePosition(node);
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(p0 + new Vector3(0,0.5f, 0) + floorOffset, 0.1f);
                }

                foreach (MapGraph.Edge e in map.Graph.m_allBridges)
                {
                    Vector3 p0 = GetNodePosition(e.u);
                    Vector3 p1 = GetNodePosition(e.v);

                    Gizmos.color = Color.magenta;
                    Gizmos.DrawLine(p0 + new Vector3(0, 0.5f, 0) + floorOffset, p1 + new Vector3(0, 0.5f, 0) + floorOffset);
                }

                List<MapGraph.MapNode> path = map.Graph.MainPath();
                for (int i = 1; i < path.Count; ++i)
                {
                    Vector3 p0 = GetNodePosition(path[i - 1]);
                    Vector3 p1 = GetNodePosition(path[i]);

                    Gizmos.color = Color.yellow;
                    Gizmos.DrawLine(p0 + new Vector3(0, 0.75f, 0) + floorOffset, p1 + new Vector3(0, 0.75f, 0) + floorOffset);

                    if (bridges.Contains(path[i]))
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawWireSphere(p1 + new Vector3(0, 1f, 0) + floorOffset, 0.1f);
                    }
                }
            }
        }

        if (ShowCuttableDoors && (m_floors != null))
        {
            foreach (DungeonGenerator.Map map in m_floors)
            {
                if (map.Graph == null)
                {
                    continue;
                }

                int floorIndex = m_floors.IndexOf(map);
                Vector3 floorOffset = GetFloorOffset(floorIndex / NumFloors, floorIndex % NumFloors);

                foreach (MapGraph.MapNode node in map.Graph.CollapsedNodes)
                {
                    // Uses the same grouping as RemoveExtraDoors but only visualises it: door
                    // nodes from one collapsed node that lead to the same neighbour are marked and
                    // chained with Debug.DrawLine, which appears in the scene view rather than as
                    // a gizmo.
                    IEnumerable<MapGraph.MapNode> doors = node.Edges.Where(e => e.Type == MapGraph.MapNodeType.Door);
                    if (doors.Count() > 1)
                    {
                        Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>> dooradj = new Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>>();
                        foreach (MapGraph.MapNode d in doors)
                        {
                            if (d.Edges.Count > 1)
                            {
                                MapGraph.MapNode otherNode = d.Edges[0] != node ? d.Edges[0] : d.Edges[1];
                                if (!dooradj.ContainsKey(otherNode))
                                {
                                    dooradj[otherNode] = new List<MapGraph.MapNode>();
                                }
                                dooradj[otherNode].Add(d);
                            }
                        }

                        foreach (List<MapGraph.MapNode> others in dooradj.Values)
                        {
                            if (others.Count > 1)
                            {
                                foreach(MapGraph.MapNode d in others)
                                {
                                    Vector3 p1 = GetNodePosition(d);
                                    Gizmos.color = Color.magenta;
                                    Gizmos.DrawWireSphere(p1 + new Vector3(0, 0.5f, 0) + floorOffset, 0.1f);
                                }

                                Vector3 prev = GetNodePosition(others[0]);
                                for (int i = 1; i < others.Count; i++)
                                {
                                    Vector3 pt = GetNodePosition(others[i]);
                                    Gizmos.color = Color.magenta;
                                    UnityEngine.Debug.DrawLine(prev + new Vector3(0, 0.5f, 0) + floorOffset, pt + new Vector3(0, 0.5f, 0) + floorOffset);
                                    prev = pt;
                                }
                            }
                        }
                    }
                }
            }
        }
	}

    /// <summary>
    /// Leaves at most one door between any two collapsed nodes. For each node with several door
    /// neighbours, the doors are grouped by the node on their far side. From any group of two or
    /// more, random doors are removed until one remains. A removed door has its door flag cleared
    /// on both cells, is unlinked from both neighbours and is dropped from CollapsedNodes.
    /// </summary>
    public void RemoveExtraDoors(DungeonGenerator.Map map)
    {
        for (int i = 0; i < map.Graph.CollapsedNodes.Count; i++)
        {
            MapGraph.MapNode node = map.Graph.CollapsedNodes[i];

            IEnumerable<MapGraph.MapNode> doors = node.Edges.Where(e => e.Type == MapGraph.MapNodeType.Door);
            if (doors.Count() > 1)
            {
                Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>> dooradj = new Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>>();
                foreach (MapGraph.MapNode d in doors)
                {
                    // A door node is expected to link exactly the two nodes it separates, Edges[0]
                    // and Edges[1]; the one that is not the current node becomes the grouping key.
                    // Doors with a single link are not grouped and are never removed.
                    if (d.Edges.Count > 1)
                    {
                        MapGraph.MapNode otherNode = d.Edges[0] != node ? d.Edges[0] : d.Edges[1];
                        if (!dooradj.ContainsKey(otherNode))
                        {
                            dooradj[otherNode] = new List<MapGraph.MapNode>();
                        }
                        dooradj[otherNode].Add(d);
                    }
                }

                foreach (List<MapGraph.MapNode> others in dooradj.Values)
                {
                    while (others.Count > 1)
                    {
                        MapGraph.MapNode selectedDoorNode = RandomEx.FromArray<MapGraph.MapNode>(others);
                        others.Remove(selectedDoorNode);

                        // Points[0] and Points[1] are the door's two cells. The direction between
                        // them clears the door on one cell, and the opposite direction clears it
                        // on the other, keeping both cells consistent.
                        Point p0 = selectedDoorNode.Points[0];
                        Point p1 = selectedDoorNode.Points[1];

                        Direction dir = Map.GetDirection(p0, p1);
                        map[p0].ClearDoor(dir);
                        map[p1].ClearDoor(Map.GetOppositeDirection(dir));
                        selectedDoorNode.Edges[0].Edges.Remove(selectedDoorNode);
                        selectedDoorNode.Edges[1].Edges.Remove(selectedDoorNode);

                        // Removing an entry before index i shifts the current node down one place,
                        // so i is decremented to avoid skipping a node. Example: i is 5 and the
                        // removed door sat at index 2. The current node moves to 4, i becomes 4,
                        // and the loop's increment then reaches the next unvisited node at 5.
                        int removedIndex = map.Graph.CollapsedNodes.IndexOf(selectedDoorNode);
                        map.Graph.CollapsedNodes.Remove(selectedDoorNode);
                        if (removedIndex >= 0 && removedIndex < i)
                        {
                            --i;
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Appends each log message to History while subscribed, so messages end up in the saved
	/// dungeon history.
	/// </summary>
	void MessageHandler(LogMessage msg)
	{
		History.Messages.Add(msg);
	}

    /// <summary>
    /// Entering adventure mode starts the style's music (the list when it has entries, otherwise
    /// the single track) and subscribes MessageHandler. Any other mode unsubscribes it.
    /// </summary>
    void GameModeChanged()
    {
        if (Game.CurrentMode == GameMode.Adventure)
        {
            if (Style.MusicList == null || Style.MusicList.Length == 0)
            {
                FlowController.Instance.PlayMusic(Style.Music);
            }
            else
            {
                FlowController.Instance.PlayMusic(Style.MusicList);
            }
            MessageLog.Instance.OnNewMessage += MessageHandler;
        }
        else
        {
            MessageLog.Instance.OnNewMessage -= MessageHandler;
        }
    }

    #region Dungeon creation/destruction
    /// <summary>
    /// Removes every child of the dungeon, including players spawned by SpawnPlayer.
    /// DestroyImmediate makes childCount drop on each pass, so the loop ends. The lists are then
    /// nulled, which turns the gizmos off and leaves the lookups without data until a build or
    /// load.
    /// </summary>
    [ContextMenu("Destroy Dungeon")]
    public void DestroyDungeon()
    {
        Transform tower = transform;
        while (tower.childCount > 0)
        {
            DestroyImmediate(tower.GetChild(0).gameObject);
        }
        Jammers = null;
        SecretDoors = null;
        Doors = null;
        m_players = null;
        m_floors = null;
        m_floorTransforms = null;
        m_stairsUp = null;
        m_stairsDown = null;
        m_stairPairs = null;
    }

    /// <summary>
    /// Editor menu action that picks a fresh Seed; BuildDungeon derives every floor's seeds from
    /// it.
    /// </summary>
    [ContextMenu("Randomize")]
    void NewSeed()
    {
        Seed = MyRandom.Range(0, int.MaxValue);
    }

    /// <summary>
    /// World offset of a floor's origin. Each tower and floor slot is one cell larger than the
    /// floor itself, leaving a one-cell gap. Example: Width 16, Height 16, tower 1, floor 2 gives
    /// (17, 0, 34).
    /// </summary>
    Vector3 GetFloorOffset(int tower, int floor)
    {
        return new Vector3(tower * (Width + 1), 0, floor * (Height + 1));
    }

    /// <summary>
    /// Inverse of the z offset: z is rounded up, then divided by the floor stride. Example: with
    /// Height 16, z 35.2 gives 36 / 17 = 2. The Point overload divides the world row directly.
    /// </summary>
    public int GetFloorIndex(Vector3 pos)
    {
        return Mathf.CeilToInt(pos.z) / (Height + 1);
    }

    public int GetFloorIndex(Point pos)
    {
        return pos.Y / (Height + 1);
    }

    /// <summary>
    /// Same division along x with the tower stride, Width + 1.
    /// </summary>
    public int GetTowerIndex(Vector3 pos)
    {
        return Mathf.CeilToInt(pos.x) / (Width + 1);
    }

    public int GetTowerIndex(Point pos)
    {
        return pos.X / (Width + 1);
    }

    public List<DungeonGenerator.Map> Floors { get { return m_floors; } }

    /// <summary>
    /// All GetFloor overloads index m_floors as tower * NumFloors + floor. The position overloads
    /// first split a world position into those two parts.
    /// </summary>
    public DungeonGenerator.Map GetFloor(Point pos)
    {
        int t = GetTowerIndex(pos);
        int f = GetFloorIndex(pos);
        return m_floors[t * NumFloors + f];
    }

    public DungeonGenerator.Map GetFloor(int tower, int floor)
    {
        return m_floors[tower * NumFloors + floor];
    }

    public DungeonGenerator.Map GetFloor(Vector3 pos)
    {
        int t = GetTowerIndex(pos);
        int f = GetFloorIndex(pos);
        return m_floors[t * NumFloors + f];
    }

    public int GetTowerFloorIndex(Vector3 pos)
    {
        int t = GetTowerIndex(pos);
        int f = GetFloorIndex(pos);
        return t * NumFloors + f;
    }

    /// <summary>
    /// Works like the Vector3 version, except that on the top floor of a dungeon with a boss or
    /// treasure floor the tower is forced to 0. Only tower 0's top floor transform holds the shared
    /// floor's objects. Example: 3 floors and 2 towers; a point on tower 1's top floor gives 0 * 3
    /// + 2 = 2 instead of 5.
    /// </summary>
    public int GetTowerFloorIndex(Point pos)
    {
        int t = GetTowerIndex(pos);
        int f = GetFloorIndex(pos);

        bool hasBossFloor = Mission.Settings.bossFloor || Mission.Settings.treasureFloor;
        if (f == NumFloors - 1 && hasBossFloor)
        {
            t = 0;
        }
        return t * NumFloors + f;
    }

    /// <summary>
    /// Returns the first spawned player whose PlayerHud is enabled. A null list only logs a
    /// warning, while a list with no enabled HUD logs an error; both cases return null.
    /// </summary>
    public Transform GetActivePlayer()
    {
        if (m_players == null)
        {
            UnityEngine.Debug.LogWarning("NO ACTIVE PLAYER!");
            return null;
        }

        foreach (Transform player in m_players)
        {
            if (player.GetComponent<PlayerHud>().enabled)
            {
                return player;
            }
        }
        UnityEngine.Debug.LogError("NO ACTIVE PLAYER!");
        return null;
    }
 
    /// <summary>
    /// Entry point for the editor and at runtime. The tower count comes from the style or from
    /// NumTowers, depending on SettingsFromStyle.
    /// </summary>
    [ContextMenu("Create Dungeon")]
    public void CreateDungeon()
    {
        if (SettingsFromStyle)
        {
            BuildDungeon(Style.Settings.towers);
        }
        else
        {
            BuildDungeon(NumTowers);
        }
    }

    /// <summary>
    /// Generates the whole dungeon from Seed. The old dungeon is destroyed first, and the random
    /// generator is seeded before any size is drawn. Floors are built tower by tower so each
    /// tower's stairs are paired right after its floors. LockStairs runs only once all towers
    /// exist, because it places keys on other towers' floors. At the end MyRandom is reseeded from
    /// the clock, so later play does not follow Seed.
    /// </summary>
    public void BuildDungeon(int numTowers)
    {
        Version = DungeonVersion;

        TutorialManager.SetState("DungeonEntered", true);
        DestroyDungeon();
        Treasure = new DungeonTreasure();
        History = new DungeonHistory();

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        MyRandom.Reset();
        MyRandom.Seed = Seed;

        // Mission must be defined
        if (null == Mission)
        {
            // Without a mission, the style's default mission supplies the boss, treasure-floor and
            // artifact settings read below.
            Mission = Style.DefaultMission;
        }

        if (SettingsFromStyle)
        {
            // Size and floor count are drawn in this fixed order right after seeding, so the same
            // Seed and style reproduce them.
            Width = MyRandom.Range(Style.Settings.minWidth, Style.Settings.maxWidth + 1);
            Height = MyRandom.Range(Style.Settings.minHeight, Style.Settings.maxHeight + 1);
            NumFloors = MyRandom.Range(Style.Settings.floors, Style.Settings.maxFloors + 1);
        }

        if (Mission.Settings.bossFloor || Mission.Settings.treasureFloor)
        {
            NumFloors++;
        }

        NumTowers = numTowers;
        // The block grid covers all towers and floors plus the one-cell gaps between them.
        // Example: 2 towers of width 16 give 2 * 16 + 1 = 33 columns.
        int totalWidth = NumTowers * Width + (NumTowers - 1);
        int totalHeight = NumFloors * Height + (NumFloors - 1);
        GetComponent<BlockGridManager>().Reset(totalWidth, totalHeight);

        UnityEngine.Debug.LogWarning(string.Format("Building Dungeon: Lv {0}, Seed {1}, Style {2}, {3}x{4}x{5}x{6}",Level,Seed, Style.name, Width, Height, NumFloors, NumTowers));
        // seed is advanced cumulatively and is not reset between towers, so each tower continues
        // from where the previous one stopped. Example with Seed 100 and 3 floors: tower 0 uses
        // 100, 9213 and 27439, and tower 1 uses 27439, 36552 and 54778.
        int seed = Seed;

        m_players = new List<Transform>();
        m_floors = new List<DungeonGenerator.Map>();
        m_floorTransforms = new List<Transform>();
        m_stairsUp = new List<Transform>();
        m_stairsDown = new List<Transform>();
        m_stairPairs = new List<int>();
        Jammers = new List<MapJammer>();
        SecretDoors = new List<GridTransform>();
        Doors = new List<GridTransform>();

        for (int i = 0; i < NumTowers; i++)
        {
            GameObject tower = new GameObject("Tower " + i.ToString());
            Transform towerTransform = tower.transform;
            towerTransform.parent = this.transform;
            // Records where this tower's staircases start in the shared lists, so the pairing
            // below covers only this tower's stairs.
            int stairupOffset = m_stairsUp.Count;
            int stairdownOffset = m_stairsDown.Count;        

            for (int j = 0; j < NumFloors; j++)
            {
                seed = seed + j * 9113;

                GameObject floor = new GameObject("Floor " + j.ToString());
                Transform floorTransform = floor.transform;
                floorTransform.parent = towerTransform;
                m_floorTransforms.Add(floorTransform);

                DungeonGenerator.Map map;

                bool newFloor = true;
                // create boss floor
                if (j == NumFloors - 1 && Mission.Settings.bossFloor)
                {
                    // Only tower 0 generates the shared top floor. Later towers take the same Map
                    // from tower 0's slot and build no objects for it.
                    if (i == 0)
                    {
                        map = DungeonGenerator.Map.GenerateBossFloor(NumTowers, NumFloors, 7, Mission.Settings.bossType);
                    }
                    else
                    {
                        newFloor = false;
                        map = GetFloor(0, NumFloors - 1);
                    }
                }
                else if (j == NumFloors - 1 && Mission.Settings.treasureFloor)
                {
                    if (i == 0)
                    {
                        map = DungeonGenerator.Map.GenerateTreasureFloor(NumTowers, 7);
                    }
                    else
                    {
                        newFloor = false;
                        map = GetFloor(0, NumFloors - 1);
                    }
                }
                else
                {
                    Point towerStart = new Point(0, 0);

                    if (j > 0)
                    {
                        // Floors above the first are generated with forceStart and a start point
                        // copied from the Exit cell of m_floors[j - 1]. This puts a floor's
                        // entrance where the floor below had its exit.
                        DungeonGenerator.SpecialCell currentExit = m_floors[j - 1].SpecialCells.Find(sc => sc.Type == SpecialCellType.Exit);
                        towerStart = currentExit.Location;
                    }

                    map = GenerateMap(Version,seed, i, j, (j != 0), towerStart);
                }

                m_floors.Add(map);
                Vector3 floorOffset = GetFloorOffset(i, j);

                if (newFloor)
                {
                    // Each generation phase reseeds MyRandom from the floor seed, so the draws of
                    // one phase do not shift the next. LoadDungeon uses the same static-phase
                    // seed, which lets it rebuild identical walls from a save.
                    List<Wall> walls = map.GetWalls(j);
                    MyRandom.Seed = seed + j + j * 41;
                    MyRandom.Reset();
                    GenerateStaticDungeon(map, floorTransform, floorOffset, walls);
                    MyRandom.Report();

                    MyRandom.Seed = seed + j + j * 13;
                    GenerateDynamicDungeon(j, map, floorTransform, floorOffset, walls);

                    MyRandom.Seed = seed + j * 37;
                    GenerateMonsters(map, floorTransform, floorOffset);
                }
                else
                {
                    // Empty containers keep every slot's layout the same, so FindChild, saving and
                    // activation work on each floor transform.
                    GameObject dynamicfloor = new GameObject("DynamicObjects");
                    dynamicfloor.transform.parent = floorTransform;

                    GameObject staticfloor = new GameObject("StaticObjects");
                    staticfloor.transform.parent = floorTransform;

                    GameObject monsters = new GameObject("Monsters");
                    monsters.transform.parent = floorTransform;
                }
            }

            // Pairs this tower's staircases in creation order: the k-th Exit staircase goes with
            // the k-th Entrance staircase, and each gets the other's position as its destination.
            int numStairUp = m_stairsUp.Count;
            int num = numStairUp - stairupOffset;
            for (int jk = 0; jk < num; jk++)
            {
                int stairUpIndex = stairupOffset + jk;
                int stairDownIndex = stairdownOffset + jk;

                // The shared top floor is built only while building tower 0, so its down
                // staircases come after tower 0's NumFloors - 2 regular ones in m_stairsDown.
                // Tower i's last up staircase is therefore paired with index NumFloors - 2 + i.
                // Example: 4 floors and tower 2 give index 4.
                if ((i > 0) && (jk == (num - 1)))
                {
                    if (Mission.Settings.bossFloor || Mission.Settings.treasureFloor)
                    {
                        int offset = NumFloors - 2;
                        stairDownIndex = offset + i;
                    }
                }
                m_stairPairs.Add(stairDownIndex);
                Staircase up = m_stairsUp[stairUpIndex].GetComponent<Staircase>();
                Staircase down = m_stairsDown[stairDownIndex].GetComponent<Staircase>();
                up.Destination = down.transform.position;
                down.Destination = up.transform.position;
            }
        }

        // Stair locking needs every tower's stairs and m_stairPairs. Boss doors are handled
        // afterwards because they copy the trigger ids that LockStairs may have put on the top
        // floor's staircases.
        LockStairs();
        if (Mission.Settings.bossFloor)
        {
            LockBossDoors();
        }
        SetEnvironment();
        if (ActivateFloors)
        {
            SetActiveFloors();
        }

        MyRandom.Seed = (int)Time.realtimeSinceStartup;
        MyRandom.Report();
    }

    /// <summary>
    /// Writes the restorable state as one Dungeon element. It contains the size attributes, the
    /// block grid's visibility as 1/0 bytes, each tower and floor's DynamicObjects and Monsters,
    /// players unless resetPlayerPosition is set, then Treasure and History. Static geometry, Seed,
    /// Level, Style and Mission are not written: LoadDungeon regenerates geometry and expects those
    /// fields to be set already. The element order must match LoadDungeon's read order.
    /// </summary>
    public void SaveDungeon(XmlWriter writer, bool resetPlayerPosition)
    {
        writer.WriteStartElement("Dungeon");
        writer.WriteAttributeString("version", Version.ToString());
        writer.WriteAttributeString("width", Width.ToString());
        writer.WriteAttributeString("height", Height.ToString());
        writer.WriteAttributeString("towers", NumTowers.ToString());
        writer.WriteAttributeString("floors", NumFloors.ToString());

        writer.WriteStartElement("Grid");
        BlockGridManager grid = GetComponent<BlockGridManager>();
        XmlWriterEx.Write(writer, Array.ConvertAll(grid.Visibility, b=>(b == true ? (byte)1 : (byte)0) ));
        writer.WriteEndElement();

        for (int i = 0; i < NumTowers; i++)
        {
            writer.WriteStartElement("Tower");
            writer.WriteAttributeString("index", i.ToString());
            for (int j = 0; j < NumFloors; j++)
            {
                writer.WriteStartElement("Floor");
                writer.WriteAttributeString("index", j.ToString());

                // Floor transforms are stored tower-major, matching the m_floors index tower *
                // NumFloors + floor.
                Transform floorTransform = m_floorTransforms[j + i * NumFloors];
                Transform dynamicObjects = floorTransform.FindChild("DynamicObjects");

                // store dynamic objects
                writer.WriteStartElement("DynamicObjects");
                writer.WriteAttributeString("count", dynamicObjects.childCount.ToString());

                int itemIndex = 0;
                foreach (Transform item in dynamicObjects.transform)
                {
                    // Instantiate names each copy with a seven-character "(Clone)" suffix, which
                    // is cut off here so the type matches the part name that LoadDungeon searches
                    // for.
                    string typeName = item.name.Substring(0, item.name.Length - 7);

                    writer.WriteStartElement("DynamicObject");

                    writer.WriteAttributeString("index", itemIndex.ToString());
                    itemIndex++;

                    writer.WriteAttributeString("type", typeName);
                    XmlWriterEx.Write(writer, item.position);

                    // Objects without a GridTransform are written as facing North, so every entry
                    // has a position and a direction in the same order.
                    GridTransform gridItem = item.GetComponent<GridTransform>();
                    if (gridItem != null)
                    {
                        XmlWriterEx.Write(writer, gridItem.Direction);
                    }
                    else
                    {
                        XmlWriterEx.Write(writer, GridDirection.North);
                    }

                    // Each SerializableDungeonComponent is wrapped in an element named after its
                    // full type name, in GetComponents order. LoadDungeon reads them back in the
                    // same way, so a prefab's component set has to stay the same between save and
                    // load.
                    SerializableDungeonComponent[] components = item.gameObject.GetComponents<SerializableDungeonComponent>();

                    foreach (SerializableDungeonComponent component in components)
                    {
                        writer.WriteStartElement(component.GetType().ToString());

                        component.WriteXml(writer);

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // monster groups
                Transform monsterGroups = floorTransform.FindChild("Monsters");

                writer.WriteStartElement("Monsters");
                writer.WriteAttributeString("count", monsterGroups.childCount.ToString());

                foreach (Transform monsterGroup in monsterGroups.transform)
                {
                    PartyComponent party = monsterGroup.GetComponent<PartyComponent>();

                    writer.WriteStartElement("MonsterGroup");

                    // Only living members are saved, so dead monsters do not come back on reload
                    // and a group's count shrinks to match.
                    writer.WriteAttributeString("count", party.Party.LivingMembers.Count().ToString());
                    writer.WriteAttributeString("type", monsterGroup.GetComponent<MonsterWander>().GroupType.ToString());

                    GridTransform grid2 = monsterGroup.GetComponent<GridTransform>();
                    XmlWriterEx.Write(writer, grid2.Position);
                    XmlWriterEx.Write(writer, grid2.Direction);

                    // monsters
                    foreach (Monster monster in party.Party.LivingMembers)
                    {
                        writer.WriteStartElement("Monster");

                        // A monster is stored as its class name and level; LoadMonsters looks the
                        // name up in the current style's monster set.
                        XmlWriterEx.Write(writer, monster.MonsterClass.name);
                        XmlWriterEx.Write(writer, monster.Level);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.WriteEndElement();

            }


            writer.WriteEndElement();
        }


        // When no players are written, a reload spawns them at each tower's floor-0 entrance
        // instead.
        if (!resetPlayerPosition)
        {
            foreach (Transform player in m_players)
            {
                writer.WriteStartElement("Player");
                XmlWriterEx.Write(writer, player.position);
                XmlWriterEx.Write(writer, player.rotation);
                XmlWriterEx.Write(writer, player.GetComponent<PlayerController>().enabled);
                writer.WriteEndElement();
            }
        }

        XmlWriterEx.Write(writer, Treasure);
        XmlWriterEx.Write(writer, History);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Restores a dungeon written by SaveDungeon. Maps and static geometry are regenerated with the
    /// same seed sequence and version as in BuildDungeon. Dynamic objects, monsters and players are
    /// read from the XML instead of being generated. Stair pairing and LockStairs are not run here.
    /// Returns the result of Validate.
    /// </summary>
    public bool LoadDungeon(XmlReader reader)
    {
        DestroyDungeon();

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();
        reader.MoveToContent();

        // Saves without a version attribute are treated as version 0.
        Version = 0;
        if (reader.GetAttribute("version") != null)
        {
            Version = int.Parse(reader.GetAttribute("version"));
        }
        Width = int.Parse(reader.GetAttribute("width"));
        Height = int.Parse(reader.GetAttribute("height"));
        NumTowers = int.Parse(reader.GetAttribute("towers"));
        NumFloors = int.Parse(reader.GetAttribute("floors"));

        reader.ReadStartElement("Dungeon");

        int totalWidth = NumTowers * Width + (NumTowers - 1);
        int totalHeight = NumFloors * Height + (NumFloors - 1);
        GetComponent<BlockGridManager>().Reset(totalWidth, totalHeight);

        reader.MoveToContent();
        reader.ReadStartElement("Grid");

        BlockGridManager grid = GetComponent<BlockGridManager>();
        // Visibility is read back from the byte array, where any nonzero byte means visible.
        grid.Visibility = Array.ConvertAll<byte,bool>(XmlReaderEx.Read<byte[]>(reader), b => b != 0 );
        reader.ReadEndElement();


        UnityEngine.Debug.LogWarning(string.Format("Building Dungeon: Lv {0}, Seed {1}, Style {2}, {3}x{4} {5}", Level, Seed, Style.name, Width, Height, NumFloors));
        int seed = Seed;

        MyRandom.Seed = Seed;
        MyRandom.Reset();

        m_players = new List<Transform>();
        m_floors = new List<DungeonGenerator.Map>();
        m_floorTransforms = new List<Transform>();
        m_stairsUp = new List<Transform>();
        m_stairsDown = new List<Transform>();
        Jammers = new List<MapJammer>();
        SecretDoors = new List<GridTransform>();
        Doors = new List<GridTransform>();

        for (int i = 0; i < NumTowers; i++)
        {
            reader.MoveToContent();
            reader.ReadStartElement("Tower");

            GameObject tower = new GameObject("Tower " + i.ToString());
            Transform towerTransform = tower.transform;
            towerTransform.parent = this.transform;

            for (int j = 0; j < NumFloors; j++)
            {
                seed = seed + j * 9113;

                reader.MoveToContent();
                reader.ReadStartElement("Floor");
                
                GameObject floor = new GameObject("Floor " + j.ToString());
                Transform floorTransform = floor.transform;
                floorTransform.parent = towerTransform;
                m_floorTransforms.Add(floorTransform);

                bool newFloor = true;
                DungeonGenerator.Map map;

                // Uses the same floor selection and seeds as BuildDungeon, so with the same Seed,
                // Version, Mission and style each map is regenerated as it was built.
                if (j == NumFloors - 1 && Mission.Settings.bossFloor)
                {
                    if (i == 0)
                    {
                        map = DungeonGenerator.Map.GenerateBossFloor(NumTowers, NumFloors, 7, Mission.Settings.bossType);
                    }
                    else // only one boss floor now
                    {
                        newFloor = false;
                        map = GetFloor(0, NumFloors - 1);
                    }
                }
                else if (j == NumFloors - 1 && Mission.Settings.treasureFloor)
                {
                    if (i == 0)
                    {
                        map = DungeonGenerator.Map.GenerateTreasureFloor(NumTowers, 7);
                    }
                    else
                    {
                        newFloor = false;
                        map = GetFloor(0, NumFloors - 1);
                    }
                }
                else
                {
                    Point towerStart = new Point(0, 0);

                    if (j > 0)
                    {
                        DungeonGenerator.SpecialCell currentExit = m_floors[j - 1].SpecialCells.Find(sc => sc.Type == SpecialCellType.Exit);
                        towerStart = currentExit.Location;
                    }

                    map = GenerateMap(Version, seed, i, j, (j != 0), towerStart);
                }

                m_floors.Add(map);
                Vector3 floorOffset = GetFloorOffset(i, j);

                // Static objects are rebuilt from the regenerated map, while the DynamicObjects
                // and Monsters elements are read for every slot, including the empty ones of a
                // shared top floor.
                List<Wall> walls = map.GetWalls(j);
               
                if (newFloor)
                {
                    MyRandom.Seed = seed + j + j * 41;
                    MyRandom.Reset();
                    GenerateStaticDungeon(map, floorTransform, floorOffset, walls);
                    MyRandom.Report();
                }
                else
                {
                    GameObject staticfloor = new GameObject("StaticObjects");
                    staticfloor.transform.parent = floorTransform;
                }

                // These reseeds mirror BuildDungeon's phase seeds even though the content comes
                // from XML, so any random draw made while loading, such as replacing an unknown
                // monster, stays tied to the floor.
                MyRandom.Seed = seed + j + j * 13;
                LoadDynamicObjects(reader, floorTransform);

                MyRandom.Seed = seed + j * 37;
                LoadMonsters(reader, floorTransform);


                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }


        reader.MoveToContent();
        // When players were saved, one Player element is read per tower, in the order in which
        // SaveDungeon wrote m_players.
        if (reader.IsStartElement("Player"))
        {       // otherwise reset player position, from savegame
            for (int i = 0; i < NumTowers; i++)
            {
                reader.MoveToContent();
                reader.ReadStartElement("Player");
                Vector3 position = XmlReaderEx.Read<Vector3>(reader);
                Quaternion rotation = XmlReaderEx.Read<Quaternion>(reader);
                bool enabled = XmlReaderEx.Read<bool>(reader);

                SpawnPlayer(position, rotation);
                m_players[i].GetComponent<PlayerController>().enabled = enabled;

                reader.ReadEndElement();
            }
        }
        else
        {
            // With no saved players, each tower's floor-0 Entrance cell spawns a player through
            // CreateEntrance, which also places the entrance part in that floor's DynamicObjects.
            for (int i = 0; i < NumTowers; i++)
            {
                DungeonGenerator.Map floor = GetFloor(i, 0);
                Vector3 floorOffset = GetFloorOffset(i, 0);

                int floorIndex = i * NumFloors;
                Transform floorTransform = m_floorTransforms[floorIndex];
                Transform dynamicObjects = floorTransform.FindChild("DynamicObjects");

                foreach (DungeonGenerator.SpecialCell sc in floor.SpecialCells)
                {
                    Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;

                    switch (sc.Type)
                    {
                        case SpecialCellType.Entrance:
                            {
                                CreateEntrance(0, dynamicObjects, position, sc.Orientation);
                                break;
                            }
                    }
                }
            }
        }


        // Treasure must be present. History is optional: it is read only when the next element is
        // DungeonHistory and otherwise stays empty.
        Treasure = XmlReaderEx.Read<DungeonTreasure>(reader);
        History = new DungeonHistory();
        reader.MoveToContent();
        if (reader.Name == "DungeonHistory")
        {
            History = XmlReaderEx.Read<DungeonHistory>(reader);
        }

        // Consumes the closing Dungeon tag; everything inside it has been read by this point.
        reader.ReadEndElement();

        SetEnvironment();
        SetActiveFloors();
        MyRandom.Seed = (int)Time.realtimeSinceStartup;
        MyRandom.Report();

        return Validate();
    }

    /// <summary>
    /// Fails when two teleporters under the same floor transform share a destination cell, with
    /// destinations truncated to whole x and z. Example: (3.2, 0, 5.9) and (3.7, 0, 5.1) both
    /// become (3, 5), so the check fails.
    /// </summary>
    bool Validate()
    {
        for (int i = 0; i < m_floorTransforms.Count; i++)
        {
            Transform dynamicObjects = m_floorTransforms[i].FindChild("DynamicObjects");

            Teleporter[] teleports = dynamicObjects.GetComponentsInChildren<Teleporter>();
            Dictionary<Point, int> destinations = new Dictionary<Point, int>();
            foreach (Teleporter t in teleports)
            {
                Point index = new Point((int)t.Destination.x, (int)t.Destination.z);

                int v;
                if (destinations.TryGetValue(index, out v))
                {
                    return false;
                }
                destinations.Add(index, 1);
            }
        }

        return true;
    }

    /// <summary>
    /// Reads one floor's Monsters element into a new Monsters container. When count is 0 the writer
    /// produced an empty element, which ReadStartElement consumes whole, so no end tag is read in
    /// that case.
    /// </summary>
    void LoadMonsters(XmlReader reader, Transform floorTransform)
    {
        GameObject monsters = new GameObject("Monsters");
        Transform monsterTransform = monsters.transform;
        monsterTransform.parent = floorTransform;

        reader.MoveToContent();
        int count = int.Parse(reader.GetAttribute("count"));
        reader.ReadStartElement("Monsters");

        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                reader.MoveToContent();
                int groupCount = int.Parse(reader.GetAttribute("count"));
                int monsterType = int.Parse(reader.GetAttribute("type"));
                reader.ReadStartElement("MonsterGroup");

                Point position2 = XmlReaderEx.Read<Point>(reader);
                GridDirection direction = XmlReaderEx.Read<GridDirection>(reader);


                // Saved grid positions map directly onto world x and z.
                Vector3 position = new Vector3((float)position2.X, 0,(float)position2.Y);
                Quaternion rotation = GridTransform.DirectionToQuaternion(direction);

                List<int> monsterLevels = new List<int>();
                List<MonsterClass> monsterTypes = new List<MonsterClass>();
                for (int j = 0; j < groupCount; j++)
                {
                    reader.ReadStartElement("Monster");

                    string className = XmlReaderEx.Read<string>(reader);
                    int level = XmlReaderEx.Read<int>(reader);

                    // This one stored class name is rewritten before the lookup, so a save that
                    // holds it still finds its monster class.
                    if (className == "Sliver Slime")
                    {
                        className = "Silver Slime";
                    }

                    monsterLevels.Add(level);
                    // this can change if the core data has been patched
                    MonsterClass type = Style.MonsterSet.Monsters.Find(mc=> null != mc && mc.name == className);
                    // Lookup order: the style's regular monsters by name, then its boss, then a
                    // substitute chosen by SelectMonster for the saved level, with a warning.
                    if (null == type)
                    {
                        if (Style.MonsterSet.Boss.name == className)
                        {
                            type = Style.MonsterSet.Boss;
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("UNKNOWN MONSTER " + className);
                            type = SelectMonster(level);
                        }
                    }
                    monsterTypes.Add(type);

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();

                // The saved group type chooses between the boss and the regular party prefab, and
                // sets IsBoss on every monster in the group.
                var t = monsterType == MonsterGroup.Boss ? BossMonsterParty : MonsterParty;
                PartyComponent party = SpawnMonsterGroup(t, monsterTransform, position, rotation, monsterLevels, monsterTypes);
                MonsterController[] monsters2 = party.GetComponentsInChildren<MonsterController>();
                foreach (MonsterController mc in monsters2)
                {
                    mc.IsBoss = monsterType == MonsterGroup.Boss;
                }
            }
            reader.ReadEndElement();
        }
    }

    /// <summary>
    /// Rebuilds one floor's DynamicObjects. A type is looked up by part name in the style, then in
    /// the mission, then among the fixed templates. An unknown type is logged, its children are
    /// skipped and the loop moves on. Afterwards the child count is compared with the saved count.
    /// </summary>
    void LoadDynamicObjects(XmlReader reader, Transform floorTransform)
    {
        reader.MoveToContent();
        int objectCount = int.Parse(reader.GetAttribute("count"));

        reader.ReadStartElement("DynamicObjects");

        GameObject surface = new GameObject("DynamicObjects");
        Transform surfaceTransform = surface.transform;
        surfaceTransform.parent = floorTransform;

        if (objectCount > 0)
        {
            reader.MoveToContent();


            // The loop runs while the next element is a DynamicObject, not by the saved count, so
            // a skipped entry shows up only as a mismatch in the final count check.
            while (reader.Name == "DynamicObject")
            {
                string type = reader.GetAttribute("type");
                reader.ReadStartElement("DynamicObject");

                Vector3 pos = XmlReaderEx.Read<Vector3>(reader);
                GridDirection dir = XmlReaderEx.Read<GridDirection>(reader);

                Quaternion rot = GridTransform.DirectionToQuaternion(dir);

                Transform itemTemplate = null;
                itemTemplate = Style.FindPartByName(type);
                if (itemTemplate == null)
                {
                    itemTemplate = Mission.FindPartByName(type);
                }
                if (itemTemplate == null)
                {
                    switch (type)
                    {
                        case "TreasureChestLg":
                            itemTemplate = TreasureLarge;
                            break;
                        case "TreasureChestMd":
                            itemTemplate = TreasureMedium;
                            break;
                        case "TreasureChestSm":
                            itemTemplate = TreasureSmall;
                            break;
                        case "Tombstone":
                            itemTemplate = TombstoneTemplate;
                            break;
                        case "Teleporter":
                            itemTemplate = TeleporterTemplate;
                            break;
                        default:
                            {
                                // After ReadStartElement the reader is inside the unknown object.
                                // Every child is skipped up to the end tag, which is then
                                // consumed, leaving the reader on the next sibling.
                                UnityEngine.Debug.LogError("Bad object " + type);
                                reader.MoveToContent();
                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    reader.Skip();
                                    reader.MoveToContent();
                                }
                                reader.ReadEndElement();
                                reader.MoveToContent();
                                continue;
                            }
                    }
                }
                Transform item = Instantiate(itemTemplate, pos, rot) as Transform;
                item.parent = surfaceTransform;

                SerializableDungeonComponent[] components = item.gameObject.GetComponents<SerializableDungeonComponent>();

                // Each component on the new instance expects an element named after its type, in
                // the order GetComponents returns them, matching how SaveDungeon wrote them.
                foreach (SerializableDungeonComponent component in components)
                {
                    reader.ReadStartElement(component.GetType().ToString());
                    component.ReadXml(reader);
                    reader.ReadEndElement();
                }

                reader.ReadEndElement();
                reader.MoveToContent();
            }

            if (surfaceTransform.childCount != objectCount)
            {
                UnityEngine.Debug.LogError("dynamic object count mismatch");
            }

            reader.ReadEndElement();
        }
    }
#endregion

    #region Map Generation
    /// <summary>
    /// Tries generation up to 100 times, changing only the seed (seed + attempt) after each
    /// GenerationException. Per-floor settings: floor 0 has a door entrance, the top floor has a
    /// single exit, and trigger ids start at tower * 1000 + floor * 100 (tower 1, floor 2 gives
    /// 1200). If no attempt succeeds, map is never assigned and null is returned.
    /// </summary>
    DungeonGenerator.Map GenerateMap(int version, int seed, int tower, int floor, bool forceStart, Point startLocation)
    {
        UnityEngine.Debug.LogWarning("GENERATE MAP: Seed:" + seed + ", " + floor);

        MyRandom.Seed = seed;

        DungeonFloorSettings floorSettings = new DungeonFloorSettings()
        {
            entranceIsDoor = floor == 0,
            singleExit = floor == NumFloors - 1,
            baseTriggerId = tower * 1000 + floor * 100
        };

        bool success = false;
        int numTries = 0;
        DungeonGenerator.Map map = null;

        do
        {
            try
            {
                map = DungeonGenerator.Map.Generate(Width, Height, seed + numTries, version, Style.Settings, Mission.Settings, floorSettings, Style.Distribution, forceStart, startLocation);
                success = true;
            }
            catch (DungeonGenerator.GenerationException e)
            {
                UnityEngine.Debug.LogWarning("Failed to generate map\n" + e.ToString());
                success = false;
            }
            numTries++;
        } while (!success && numTries < 100);

        if (!success)
        {
            UnityEngine.Debug.LogWarning(string.Format("Dungeon Map Failed", floor));
        }

        return map;
    }

    /// <summary>
    /// Sets ambient light to a grey of the current brightness and linear fog from the style's
    /// environment settings.
    /// </summary>
    void SetEnvironment()
    {
        float C = FlowController.Brightness;
        RenderSettings.ambientLight = new Color(C, C, C, 1.0f);
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = Style.Environment.FogStart;
        RenderSettings.fogEndDistance = Style.Environment.FogEnd;
        RenderSettings.fogColor = Style.Environment.FogColor;
    }

    /// <summary>
    /// Creates non-interactive geometry under a new StaticObjects container: floor and ceiling
    /// tiles for reachable cells, plain walls, corner and cap pieces, and archways. Door walls are
    /// left to GenerateDynamicDungeon. Map row i becomes z = Height - 1 - i, so map row 0 lies at
    /// the highest z of the floor.
    /// </summary>
    void GenerateStaticDungeon(DungeonGenerator.Map floor, Transform floorTransform, Vector3 floorOffset, List<Wall> walls)
    {
        GameObject surface = new GameObject("StaticObjects");
        Transform surfaceTransform = surface.transform;
        surfaceTransform.parent = floorTransform;

        for (int i = 0; i < floor.Height; i++)
        {
            for (int j = 0; j < floor.Width; j++)
            {
                if (floor.IsPointReachable(new Point(j, i)))
                {
                    Transform ceilingTile = Instantiate(RNG.SelectOne(Style.Parts.Ceilings)) as Transform;
                    ceilingTile.position = new Vector3(j, ceilingTile.position.y, Height - 1 - i) + floorOffset;
                    ceilingTile.transform.parent = surfaceTransform;

                    Transform floorTile = Instantiate(RNG.SelectOne(Style.Parts.Floors)) as Transform;
                    floorTile.position = new Vector3(j, floorTile.position.y, Height - 1 - i) + floorOffset;
                    floorTile.transform.parent = surfaceTransform;                  
                }
            }
        }
        MyRandom.Report("FLOOR");

        {
            int lockedWalls = 0;
            foreach (Wall wall in walls)
            {
                if (wall.Door)
                {
                    continue;
                }

                // A wall belongs to its cell's north or west edge. North walls shift half a cell
                // toward +z and turn 90 degrees; west walls shift half a cell toward -x. p1 is the
                // cell on the other side of that edge.
                Vector3 wallPos = new Vector3(wall.Location.X, 0.5f, Height - 1 - wall.Location.Y) + floorOffset;
                if (wall.Orientation == Direction.North)
                {
                    wallPos.z += 0.5f;
                }
                if (wall.Orientation == Direction.West)
                {
                    wallPos.x -= 0.5f;
                }
                Quaternion rotation = Quaternion.identity;
                if (wall.Orientation == Direction.North)
                {
                    rotation = Quaternion.AngleAxis(90f, new Vector3(0f, 1f, 0f));
                }

                bool locked = false;

                Point p0 = wall.Location;
                Point p1 = new Point(wall.Location.X, wall.Location.Y - 1);
                if (wall.Orientation == Direction.West)
                {
                    p1 = new Point(wall.Location.X - 1, wall.Location.Y);
                }

                // A wall next to the key cell of a wall-mounted switch uses Walls[0] instead of a
                // random variant, so the switch is mounted on the first wall variant.
                foreach (LockedDoor ld in floor.LockedDoors)
                {
                    if (ld.WallSwitch)
                    {
                        if (ld.Key == p0 || ld.Key == p1)
                        {
                            locked = true;
                            break;
                        }
                    }
                }

                Transform wallType;
                if (locked)
                {
                    wallType = Style.Parts.Walls[0];
                    ++lockedWalls;
                }
                else
                {
                    wallType = RandomEx.FromArray(Style.Parts.Walls);
                }

                Transform wallTile = Instantiate(wallType, wallPos, rotation) as Transform;
                wallTile.parent = surfaceTransform;
            }

            MyRandom.Report(string.Format("WALLS ({0}, {1}, {2}, {3})", lockedWalls, walls.Count, floor.LockedDoors.Count, floor.LockedDoors.Sum(ld => ld.WallSwitch ? 1 : 0)));
        }

        List<CornerWall> corners = floor.GetCorners();
        foreach (CornerWall corner in corners)
        {
            Vector3 cornerPos = new Vector3(corner.Location.X, 0, Height - 1 - corner.Location.Y) + floorOffset;

            // Corner and cap prefabs are chosen by using the corner value as an index into the
            // style's arrays. Adding the cell position keeps each prefab's own offset.
            Transform cornerTile = Instantiate(Style.Parts.Corners[corner.Corner]) as Transform;
            cornerTile.localPosition += cornerPos;
            cornerTile.parent = surfaceTransform;
        }

        List<CornerWall> caps = floor.GetCaps();
        foreach (CornerWall corner in caps)
        {
            Vector3 cornerPos = new Vector3(corner.Location.X, 0, Height - 1 - corner.Location.Y) + floorOffset;

            Transform cornerTile = Instantiate(Style.Parts.Caps[corner.Corner]) as Transform;
            cornerTile.localPosition += cornerPos;
            cornerTile.parent = surfaceTransform;
        }
        MyRandom.Report("CORNERS");

        foreach (DungeonGenerator.SpecialCell cell in floor.SpecialCells)
        {
            Vector3 position = new Vector3(cell.Location.X, 0, Height - 1 - cell.Location.Y) + floorOffset;

            switch (cell.Type)
            {
                case SpecialCellType.Archway:
                    {
                        Vector3 wallPos = new Vector3(cell.Location.X, 0.5f, Height - 1 - cell.Location.Y) + floorOffset;
                        if (cell.Orientation == Direction.North)
                        {
                            wallPos.z += 0.5f;
                        }
                        if (cell.Orientation == Direction.West)
                        {
                            wallPos.x -= 0.5f;
                        }
                        Quaternion rotation = Quaternion.identity;
                        if (cell.Orientation == Direction.North)
                        {
                            rotation = Quaternion.AngleAxis(90f, new Vector3(0f, 1f, 0f));
                        }

                        Transform wallTile = Instantiate(Style.Parts.Archway, wallPos, rotation) as Transform;
                        wallTile.parent = surfaceTransform;

                        break;
                    }
            }
        }
        MyRandom.Report("SPECIAL");
    }

    /// <summary>
    /// Creates the interactive content of one floor under a new DynamicObjects container: doors,
    /// clutter, one object per special cell, and switches for locked doors. It also fills
    /// m_stairsUp and m_stairsDown and may spawn the player through CreateEntrance, so BuildDungeon
    /// relies on it to register stairs in floor order.
    /// </summary>
    void GenerateDynamicDungeon(int iFloor, DungeonGenerator.Map floor, Transform floorTransform, Vector3 floorOffset, List<Wall> walls)
    {
        GameObject surface = new GameObject("DynamicObjects");
        Transform surfaceTransform = surface.transform;
        surfaceTransform.parent = floorTransform;

        List<Transform> doors = new List<Transform>();
        List<LockedDoor> doorChecker = new List<LockedDoor>();

        // doors
        foreach (Wall wall in walls)
        {
            if (!wall.Door)
            {
                continue;
            }

            Vector3 wallPos = new Vector3(wall.Location.X, 0.5f, Height - 1 - wall.Location.Y) + floorOffset;
            if (wall.Orientation == Direction.North)
            {
                wallPos.z += 0.5f;
            }
            if (wall.Orientation == Direction.West)
            {
                wallPos.x -= 0.5f;
            }
            Quaternion rotation = Quaternion.identity;
            if (wall.Orientation == Direction.North)
            {
                rotation = Quaternion.AngleAxis(90f, new Vector3(0f, 1f, 0f));
            }

            // A door is locked when some LockedDoor names both this wall's cell and the
            // neighbouring cell across it. The matching LockedDoor is appended to doorChecker at
            // the same time as the door is added to doors, so the two lists stay index-aligned for
            // the trigger setup at the end.
            bool locked = false;
            foreach (LockedDoor ld in floor.LockedDoors)
            {
                if (ld.P0 == wall.Location || ld.P1 == wall.Location)
                {
                    Point other = floor.MoveTo(wall.Location, wall.Orientation);
                    if (ld.P0 == other || ld.P1 == other)
                    {
                        locked = true;
                        doorChecker.Add(ld);
                        break;
                    }
                }
            }

            // Secret doors replace only unlocked doors, and only when the style has a secret door
            // part and a positive chance.
            bool isSecret = false;
            Transform door = Style.Parts.PartDoor;
            if (locked)
            {
                door = Style.Parts.LockedDoor;
            }
            else if(Style.Parts.SecretDoor != null)
            {
                if (Style.Distribution.SecretDoorChance > 0f)
                {
                    if (MyRandom.Value < Style.Distribution.SecretDoorChance)
                    {
                        door = Style.Parts.SecretDoor;
                        isSecret = true;
                    }
                }
            }

            Transform doorTile = Instantiate(door, wallPos, rotation) as Transform;
            if (locked)
            {
                doors.Add(doorTile);
            }
            if (isSecret)
            {
                SecretDoors.Add(doorTile.GetComponent<GridTransform>());
            }
            Doors.Add(doorTile.GetComponent<GridTransform>());

            doorTile.parent = surfaceTransform;
        }


        // clutter
        if ((Style.Clutter != null) && (Style.Clutter.Length > 0))
        {
            List<Point> clutterAreas = floor.GetClutterLocations();
            // About one clutter piece per six clutter cells, picked with replacement so one cell
            // can get several. Example: 30 cells give 5 pieces. A treasure floor instead gets
            // twenty pieces per cell, all of the first clutter type.
            int numClutter = clutterAreas.Count / 6;

            bool lowerBoss = false;
            if (iFloor == NumFloors - 1 && Mission.Settings.treasureFloor)
            {
                lowerBoss = true;
                numClutter = clutterAreas.Count * 20;
            }

            List<Point> clutter = new List<Point>();
            for (int i = 0; i < numClutter; i++)
            {
                Point location = RandomEx.FromArray<Point>(clutterAreas);
                clutter.Add(location);
            }

            foreach (Point cp in clutter)
            {
                Vector3 position = new Vector3(cp.X, 0, Height - 1 - cp.Y) + floorOffset;

                // Each piece is jittered by up to 0.35 of a cell in x and z.
                position = position + new Vector3(MyRandom.Value * 0.7f - 0.35f, 0, MyRandom.Value * 0.7f - 0.35f);

                Transform clutterType;
                if (lowerBoss)
                {
                    clutterType = Style.Clutter[0];
                }
                else
                {
                    clutterType = RandomEx.FromArray<Transform>(Style.Clutter);
                }

                Transform c = Instantiate(clutterType, position, Quaternion.identity) as Transform;
                c.parent = surfaceTransform;
            }
        }

        // Misc parts are handed out without repeats from a copy of the style's list. When the copy
        // runs out it is refilled, so every part is used once before any part repeats.
        List<Transform> itemsLeft = DuplicateList(Style.Parts.Misc);

        foreach (DungeonGenerator.SpecialCell cell in floor.SpecialCells)
        {
            Vector3 position = new Vector3(cell.Location.X, 0, Height - 1 - cell.Location.Y) + floorOffset;

            switch (cell.Type)
            {
                case SpecialCellType.Entrance:
                    {
                        CreateEntrance(iFloor, surfaceTransform, position, cell.Orientation);
                        break;
                    }

                case SpecialCellType.Exit:
                    {
                        // The Exit of a single-floor dungeon gets the mission artifact. Otherwise
                        // a staircase is placed and recorded in m_stairsUp for pairing.
                        if (NumFloors <= 1 || (iFloor >= NumFloors))
                        {
                            Transform exit = Instantiate(Mission.Settings.Artifact, position, Quaternion.identity) as Transform;
                            exit.parent = surfaceTransform;
                        }
                        else
                        {
                            Transform stairsType = Style.Settings.floorsGoDown ? Style.Parts.StairsDown : Style.Parts.StairsUp;
                            Transform s = Instantiate(stairsType) as Transform;
                            s.position += position;
                            s.parent = surfaceTransform;
                            m_stairsUp.Add(s);
                        }
                        break;
                    }

                case SpecialCellType.Artifact:
                    {
                        Transform artifact = Instantiate(Mission.Settings.Artifact, position, Quaternion.identity) as Transform;
                        artifact.parent = surfaceTransform;
                        break;
                    }

                case SpecialCellType.Misc:
                    if (Style.Parts.Misc.Length > 0)
                    {
                        if (itemsLeft.Count == 0)
                        {
                            itemsLeft = DuplicateList(Style.Parts.Misc);
                        }

                        if (itemsLeft.Count == 0)
                        {
                            break;
                        }
                        Transform item = RandomEx.FromArray<Transform>(itemsLeft);
                        itemsLeft.Remove(item);

                        if (null != item)
                        {
                            Transform moreItem = Instantiate(item, position, Quaternion.identity) as Transform;
                            moreItem.parent = surfaceTransform;
                        }
                    }
                    break;

                case SpecialCellType.Monster:
                    break;

                case SpecialCellType.Boss:
                    break;

                case SpecialCellType.Treasure:
                    {
                        // Quality is clamped to 0..2 to pick the small, medium or large chest, so
                        // quality 5 gives the large one. The contents are chosen for Level + 1
                        // using the unclamped quality.
                        Transform[] treasureTypes = { TreasureSmall, TreasureMedium, TreasureLarge };
                        Transform treasureType = treasureTypes[Mathf.Clamp(cell.Quality, 0, treasureTypes.Length-1)];

                        Transform treasure = Instantiate(treasureType, position, Quaternion.identity) as Transform;
                        treasure.parent = surfaceTransform;
                        treasure.GetComponentInChildren<Treasure>().ChooseTreasure(Level + 1, cell.Quality);
                    }
                    break;

                case SpecialCellType.Trap:
                    {
                        Transform trap = Instantiate(RandomEx.FromArray(Style.Parts.Traps), position, Quaternion.identity) as Transform;
                        trap.parent = surfaceTransform;
                    }
                    break;


                case SpecialCellType.Teleporter:
                    {
                        Transform teleportTarget = Instantiate(TeleporterTemplate, position, Quaternion.identity) as Transform;
                        teleportTarget.parent = surfaceTransform;
                        Teleporter teleport = teleportTarget.GetComponentInChildren<Teleporter>();

                        // The teleporter destination is the second location, converted to world
                        // coordinates with the same row flip and floor offset.
                        teleport.Destination = new Vector3(cell.Location2.X, 0, Height - 1 - cell.Location2.Y) + floorOffset;
                    }
                    break;

                case SpecialCellType.Archway:
                    break;

                default:
                    throw new GenerationException("Unknown cell type");
            }
        }

        // Locked doors take their trigger from the aligned LockedDoor. A switch is placed only for
        // a positive trigger, so a zero trigger leaves the locked door without a switch on this
        // floor.
        for (int i = 0; i < doors.Count; ++i)
        {
            Transform door = doors[i];
            MovingDoor md = door.GetComponent<MovingDoor>();
            md.Locked = true;
            md.TriggerId = doorChecker[i].Trigger;

            if (md.TriggerId > 0)
            {
                AddSwitchToMap(surfaceTransform, floorOffset, doorChecker[i]);
            }
        }
    }

    /// <summary>
    /// Returns a new list with the same elements, so removals from it leave the source array
    /// untouched.
    /// </summary>
    List<T> DuplicateList<T>(IEnumerable<T> list)
    {
        List<T> l = new List<T>(list);
        return l;
    }

    /// <summary>
    /// Spawns two monsters per Monster cell, split into groups of 1 to 4, plus one boss per Boss
    /// cell. The ints built here are monster levels; SpawnMonsterGroup later picks a class for each
    /// level.
    /// </summary>
    void GenerateMonsters(DungeonGenerator.Map floor, Transform floorTransform, Vector3 floorOffset)
    {
        GameObject surface = new GameObject("Monsters");
        Transform surfaceTransform = surface.transform;
        surfaceTransform.parent = floorTransform;

        List<SpecialCell> specialCells = floor.SpecialCells.Where(sc => sc.Type == SpecialCellType.Monster).ToList();

        int groupCount = specialCells.Count();
        int monsterCount = groupCount * 2;

        int[] monsterTypes = new int[3];
        int[] monsterTypeCounts = new int[3];
        // Level 0 mixes levels 1 and 2; higher Levels mix Level, Level + 1 and Level + 2. Example
        // with 5 cells (10 monsters): at Level 0 there are 3 of level 2 and 7 of level 1. At Level
        // 3 there are 3 of level 3, 2 of level 5 and 5 of level 4.
        if (Level == 0)
        {
            monsterTypes[1] = 2;
            monsterTypeCounts[1] = (monsterCount + 3) / 4;
            monsterTypes[2] = 3;
            monsterTypeCounts[2] = 0;
            monsterTypes[0] = 1;
            monsterTypeCounts[0] = monsterCount - monsterTypeCounts[1] - monsterTypeCounts[2];
        }
        else
        {
            monsterTypes[0] = 1 + Level - 1;
            monsterTypeCounts[0] = monsterCount / 3;
            monsterTypes[1] = 1 + Level + 1;
            monsterTypeCounts[1] = monsterCount / 5;
            monsterTypes[2] = 1 + Level;
            monsterTypeCounts[2] = monsterCount - monsterTypeCounts[0] - monsterTypeCounts[1];
        }

        List<int> monstersLeft = new List<int>(monsterCount);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < monsterTypeCounts[i]; j++)
            {
                monstersLeft.Add(monsterTypes[i]);
            }
        }
        RandomEx.Shuffle(RNG.Instance, monstersLeft);
        
        // Every group first gets one monster, so none is empty. The rest go to random groups with
        // fewer than four members. The total is twice the group count while capacity is four times
        // it, so the retry loop always finds a group.
        List<int>[] groups = new List<int>[groupCount];
        for (int i = 0; i < groupCount; i++)
        {
            groups[i] = new List<int>();
            groups[i].Add(monstersLeft[i]);
        }

        int maxGroupSize = 4;
        monsterCount -= groupCount;
        for (int i = 0; i < monsterCount; i++)
        {
            int groupIndex;
            do
            {
                groupIndex = RNG.Instance.Next(0, groupCount);
            }
            while (groups[groupIndex].Count >= maxGroupSize);

            groups[groupIndex].Add(monstersLeft[i + groupCount]);
        }

        for (int i = 0; i < specialCells.Count; i++)
        {
            SpecialCell sc = specialCells[i];
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;
            // Each regular group gets a random one of the four facings.
            Direction dir = (Direction)MyRandom.Range(0, 4);
            SpawnMonsterGroup(position, DirectionToRotation(dir), groups[i]);
        }

        List<SpecialCell> bossCells = floor.SpecialCells.Where(sc => sc.Type == SpecialCellType.Boss).ToList();
        for (int i = 0; i < bossCells.Count; i++)
        {
            SpecialCell sc = bossCells[i];
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;

            List<int> monsters = new List<int>();
            // Boss level rises by two for each tower beyond the first; for example, Level 3 with 2
            // towers gives 5. The boss goes into the Monsters container of the floor that contains
            // its position.
            monsters.Add(Level + (NumTowers - 1) * 2);
            List<MonsterClass> monsterType = new List<MonsterClass>();
            monsterType.Add(Style.MonsterSet.Boss);

            int t = GetTowerIndex(position);
            int f = GetFloorIndex(position);
            Transform monstersFloorTransform = m_floorTransforms[t * NumFloors + f].FindChild("Monsters");
            PartyComponent party = SpawnMonsterGroup(BossMonsterParty, monstersFloorTransform, position, Quaternion.identity, monsters, monsterType);
            MonsterController[] monsters2 = party.GetComponentsInChildren<MonsterController>();
            foreach (MonsterController mc in monsters2)
            {
                mc.IsBoss = true;
            }
        }
    }

    /// <summary>
    /// Yaw for a grid direction; East and any other value give the identity rotation.
    /// </summary>
    public Quaternion DirectionToRotation(Direction direction)
    {
        switch (direction)
        {
            case Direction.North:       return Quaternion.AngleAxis(270, Vector3.up);
            case Direction.South:       return Quaternion.AngleAxis(90, Vector3.up);
            case Direction.West:        return Quaternion.AngleAxis(180, Vector3.up);
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Half-cell shift toward the given side, used to place objects on a cell edge.
    /// </summary>
    Vector3 DirectionToOffset(Direction direction)
    {
        Vector3 offset = Vector3.zero;
        switch (direction)
        {
            case Direction.North: offset.z += 0.5f; break;
            case Direction.South: offset.z -= 0.5f; break;
            case Direction.East: offset.x += 0.5f; break;
            case Direction.West: offset.x -= 0.5f; break;
        }
        return offset;
    }
    #endregion



    #region Level Creation
    /// <summary>
    /// On floor 0 the entrance part is raised to y 0.5, moved half a cell toward direction and
    /// rotated, and the player spawns at the unshifted cell with a separate rotation table. On
    /// other floors a staircase is placed without rotation and added to m_stairsDown, and
    /// floorsGoDown picks the prefab opposite to the one used for the Exit.
    /// </summary>
    void CreateEntrance(int iFloor, Transform parent, Vector3 position, Direction direction)
    {
        Vector3 start = position;
        Quaternion rot = Quaternion.identity;
        bool isPlayerStart = 0 == iFloor;
        if (isPlayerStart)
        {
            position.y = 0.5f;
            position = position + DirectionToOffset(direction);
            rot = DirectionToRotation(direction);
        }

        Transform entranceType = Style.Parts.PartEntrance;
        if (!isPlayerStart)
        {
            entranceType = Style.Settings.floorsGoDown ? Style.Parts.StairsUp : Style.Parts.StairsDown;
        }
        Transform tr = Instantiate(entranceType) as Transform;
        tr.position = tr.position + position;
        tr.rotation = rot;
        tr.parent = parent;

        if (!isPlayerStart)
        {
            m_stairsDown.Add(tr);
        }

        if (isPlayerStart)
        {
            // direction on staircase is backwards, inconsistent with others
            switch(direction)
            {
                case Direction.North: rot = Quaternion.AngleAxis(180, Vector3.up);break;
                case Direction.East: rot = Quaternion.AngleAxis(270, Vector3.up); break;
                case Direction.South: rot = Quaternion.AngleAxis(0, Vector3.up); break;
                case Direction.West: rot = Quaternion.AngleAxis(90, Vector3.up); break;
            }
            SpawnPlayer(start, rot);
        }
    }

    /// <summary>
    /// Ties the top floor's doors to the towers' staircase locks. It reads the staircases under
    /// tower 0's top floor transform, one per tower in child order, and records each locked
    /// staircase's trigger or -1. Each door's TriggerId + 100 selects a tower entry: doors whose
    /// entry is -1 are destroyed, and the rest become remote-switch locks that use that staircase's
    /// trigger.
    /// </summary>
    void LockBossDoors()
    {
        if (NumFloors == 1)
        {
            return;
        }

        Transform floorTransform = m_floorTransforms[NumFloors - 1];

        int[] topFloorIDs = new int[NumTowers];

        Staircase[] stairs = floorTransform.GetComponentsInChildren<Staircase>();
        for (int i = 0; i < topFloorIDs.Length; ++i)
        {
            if (stairs[i].Locked)
            {
                topFloorIDs[i] = stairs[i].TriggerId;
            }
            else
            {
                topFloorIDs[i] = -1;
            }
        }

        MovingDoor[] doors = floorTransform.GetComponentsInChildren<MovingDoor>();
        foreach (MovingDoor d in doors)
        {
            int did = d.TriggerId + 100;
            if (topFloorIDs[did] == -1)
            {
                Destroy(d.gameObject);
                continue;
            }
            d.Locked = true;
            d.RemoteSwitch = true;
            d.TriggerId = topFloorIDs[did];
        }
    }

    /// <summary>
    /// Runs (NumFloors - 1) * NumTowers rounds, one per up staircase, only when there are several
    /// towers and floors. Each round picks a tower floorA with stairs left to lock and locks its
    /// next staircase at both ends through m_stairPairs. The unlocking switch goes on tower floorB,
    /// offset from floorA by a random step, at floorB's current progress. Trigger ids count up from
    /// a fixed start.
    /// </summary>
    void LockStairs()
    {
        int id = 77000;
        if (NumTowers > 1 && NumFloors > 1)
        {
            int locked = (NumFloors - 1) * NumTowers;
            int[] floorStairLocks = new int[NumTowers];
            List<Point>[] floorOffsets = new List<Point>[NumFloors * NumTowers];
            for (int i = 0; i < floorOffsets.Length; ++i)
            {
                floorOffsets[i] = new List<Point>();
            }

            while (locked > 0)
            {
                locked--;
                int floorA = -1;
                do
                {
                    // A tower whose NumFloors - 1 staircases are all locked is never picked again.
                    // Some other tower always remains available, because successful rounds never
                    // exceed the total.
                    floorA = MyRandom.Range(0, NumTowers);
                }
                while (floorStairLocks[floorA] >= NumFloors - 1);

                int attemptFloor = floorStairLocks[floorA];
                int floorB = (MyRandom.Range(1, NumTowers - 1) + floorA) % NumTowers;
                int f1 = floorStairLocks[floorB];
                // When floorB is already at its top floor and that floor is the shared boss or
                // treasure floor, the key goes one floor lower instead.
                if (f1 == NumFloors - 1)
                {
                    if (Mission.Settings.bossFloor || Mission.Settings.treasureFloor)
                    {
                        f1 = NumFloors - 2;
                    }
                }
                int floorOffsetIndex = f1 + floorB * NumFloors;
                DungeonGenerator.Map floor = m_floors[floorOffsetIndex];
                // Keys on one floor avoid earlier keys there through floorOffsets. An
                // out-of-bounds result abandons the round, and because locked was already
                // decremented, that staircase stays unlocked.
                Point key = floor.ChooseKeyLocation(1, int.MaxValue, null, floorOffsets[floorOffsetIndex]);
                if (!floor.InBounds(key))
                {
                    continue;
                }

                floorOffsets[floorOffsetIndex].Add(key);
                floorStairLocks[floorA]++;

                DungeonGenerator.Cell cell = floor[key];
                SpecialCell switchInfo = new SpecialCell();
                switchInfo.Location = key;
                LockedDoor ld = new LockedDoor() { Key = key, Trigger = id++ };

                // Each tower owns NumFloors - 1 consecutive up staircases in m_stairsUp. Example:
                // with 3 floors, tower 1's first lock uses index 2 * 1 + 0 = 2.
                int pairID = (NumFloors - 1) * floorA + attemptFloor;

                int otherStairs = m_stairPairs[pairID];
                m_stairsUp[pairID].GetComponent<Staircase>().Locked = true;
                m_stairsUp[pairID].GetComponent<Staircase>().TriggerId = ld.Trigger;
                m_stairsDown[otherStairs].GetComponent<Staircase>().Locked = true;
                m_stairsDown[otherStairs].GetComponent<Staircase>().TriggerId = ld.Trigger;

                // Unless the key is on the floor's first special cell, the switch is mounted on
                // the first side of the cell that has a wall but no door. When no such side exists
                // it stays a floor switch.
                if (floor.SpecialCells[0].Location != key)
                {
                    for (int d = 0; d < 4; ++d)
                    {
                        Direction direction = (Direction)d;
                        if (cell.HasWall(direction) && !cell.HasDoor(direction))
                        {
                            ld.WallSwitch = true;
                            ld.WallOrientation = direction;
                            break;
                        }
                    }
                }

                // IndexOf finds the map's first slot, which for a shared top floor is tower 0's;
                // that slot's DynamicObjects holds the floor's objects.
                int mapIndex = m_floors.IndexOf(floor);
                Vector3 offset = GetFloorOffset(mapIndex / NumFloors, mapIndex % NumFloors);
                AddSwitchToMap(m_floorTransforms[mapIndex].FindChild("DynamicObjects"), offset, ld);
            }
        }
    }

    /// <summary>
    /// Creates the switch for a LockedDoor at its key cell. A wall switch is turned toward its wall
    /// and shifted half a cell onto it, keeping the prefab's own rotation and offset; otherwise a
    /// floor switch sits at the cell centre. The switch gets the door's trigger id and wall
    /// direction.
    /// </summary>
    void AddSwitchToMap(Transform parentTransform, Vector3 floorOffset, LockedDoor switchInfo)
    {
        Transform switchTile;

        Vector3 pos = new Vector3(switchInfo.Key.X, 0, Height - 1 - switchInfo.Key.Y) + floorOffset;
        Quaternion rotation = Quaternion.identity;
        if (switchInfo.WallSwitch)
        {
            switchTile = Instantiate(Style.Parts.WallSwitch) as Transform;

            switchTile.localRotation = DirectionToRotation(switchInfo.WallOrientation) * switchTile.localRotation;
            switchTile.localPosition = switchTile.localPosition + DirectionToOffset(switchInfo.WallOrientation) + pos;
        }
        else
        {
            switchTile = Instantiate(Style.Parts.FloorSwitch, pos, rotation) as Transform;
        }

        switchTile.parent = parentTransform;

        Switch sw = switchTile.GetComponent<Switch>();
        sw.TriggerId = switchInfo.Trigger;
        sw.Dir = switchInfo.WallOrientation;
    }

    /// <summary>
    /// Players are parented to the dungeon root, so DestroyDungeon removes them. m_players keeps
    /// spawn order, which SaveDungeon writes and LoadDungeon relies on when indexing.
    /// </summary>
    void SpawnPlayer(Vector3 position, Quaternion orientation)
    {
        Transform spawnTransform = Instantiate(PlayerSpawner, position, orientation) as Transform;
        spawnTransform.parent = transform;
        m_players.Add(spawnTransform);
    }

    /// <summary>
    /// Picks a random class at or below monsterLevel. When none qualify, the limit is raised by 2
    /// up to five times (at most +10); after that it falls back to any non-null class and logs an
    /// error. Example: level 1 with the weakest class at level 4 succeeds on the second raise, at
    /// limit 5.
    /// </summary>
    MonsterClass SelectMonster(int monsterLevel)
    {
        IEnumerable<MonsterClass> potentialMonsterTypes = Style.MonsterSet.Monsters.Where(m => m != null && m.Level <= monsterLevel);
        int tries = 0;
        while (potentialMonsterTypes.Count() == 0 && tries < 5)
        {
            monsterLevel += 2;
            tries++;
            potentialMonsterTypes = Style.MonsterSet.Monsters.Where(m => m != null && m.Level <= monsterLevel);
        }

        if (potentialMonsterTypes.Count() == 0)
        {
            UnityEngine.Debug.LogError("Still No Potential Monsters: " + Style.ToString());
            potentialMonsterTypes = Style.MonsterSet.Monsters.Where(m => m != null);
        }

        MonsterClass monsterClass = RNG.SelectOne(potentialMonsterTypes);
        return monsterClass;
    }

    /// <summary>
    /// Shuffles the levels, chooses a class for each level, and spawns a regular party in the
    /// Monsters container of the floor that contains position. An empty level list logs an error
    /// and spawns nothing.
    /// </summary>
    public void SpawnMonsterGroup(Vector3 position, Quaternion rotation, List<int> monsterLevels)
    {
        // add monsters
        RandomEx.Shuffle(monsterLevels);

        List<MonsterClass> monsterTypes = new List<MonsterClass>();

        for (int i = 0; i < monsterLevels.Count; i++)
        {
            int level = monsterLevels[i];

            MonsterClass monsterType = SelectMonster(level);
            monsterTypes.Add(monsterType);
        }

        if (monsterTypes.Count == 0)
        {
            UnityEngine.Debug.LogError("No valid monster types found");
            return;
        }

        int t = GetTowerIndex(position);
        int f = GetFloorIndex(position);
        Transform monstersTransform = m_floorTransforms[t * NumFloors + f].FindChild("Monsters");
        SpawnMonsterGroup(MonsterParty, monstersTransform, position, rotation, monsterLevels, monsterTypes);
    }

    /// <summary>
    /// Instantiates the party prefab, adds a fresh PartyComponent and gives each member a battle
    /// slot. One monster stands front centre; two stand front left and right; three add a rear
    /// centre; four fill front and rear, left and right. Groups of two or fewer are marked
    /// single-row.
    /// </summary>
    PartyComponent SpawnMonsterGroup(Transform monsterParty, Transform parentTransform, Vector3 position, Quaternion rotation, List<int> monsterLevels, List<MonsterClass> monsterTypes)
    {
        Transform spawnTransform = Instantiate(monsterParty, position, rotation) as Transform;
        spawnTransform.parent = parentTransform;

        PartyComponent party = spawnTransform.gameObject.AddComponent<PartyComponent>();

        party.Party = new Party();
        int numMonsters = monsterLevels.Count;

        for (int i = 0; i < numMonsters; i++)
        {
            BattlePosition pos = (i % 2 == 0) ? BattlePosition.Left : BattlePosition.Right;

            BattleRow row = (i < 2) ? BattleRow.Front : BattleRow.Rear;
            if ((numMonsters & 1) == 1)
            {
                if (i >= 2)
                {
                    pos = BattlePosition.Center;
                }
                if (numMonsters == 1)
                {
                    pos = BattlePosition.Center;
                }
            }


            BattleSlot slot = new BattleSlot() { Position = pos, Row = row, SingleRow = numMonsters <= 2 };
            AddMonsterToParty(party, monsterTypes[i], monsterLevels[i], slot);
        }
        return party;
    }

    /// <summary>
    /// Levels a new monster up monsterLevel times, healing after each level. It then spawns the
    /// monster's sprite object under the party. Sprite scale grows from the size class's start
    /// scale to its max scale over six levels above the class's own level. Example: Medium, four
    /// levels up gives t = 3 / 6 = 0.5 and an x/z scale of 0.04. The sprite is then raised by
    /// scale.z * 5 = 0.2.
    /// </summary>
    public Creature AddMonsterToParty(PartyComponent party, MonsterClass monsterType, int monsterLevel, BattleSlot slot)
    {
        Monster monster = Monster.CreateMonster(monsterType);
        for (int l = 0; l < monsterLevel; l++)
        {
            monster.Class.LevelUp(monster, null);
            monster.Heal();
        }

        party.Party.AddToParty(monster);

        Transform partyTransform = party.transform;
        
        Transform spawnTransform = Instantiate(monsterType.Monster, partyTransform.position, partyTransform.rotation) as Transform;

        int levelsUp = monster.Level - monster.MonsterClass.Level;

        // scale up with level
        Vector3 startScale;
        Vector3 maxScale;
        switch (monster.MonsterClass.Size)
        {
            case MonsterSize.Small:
                startScale = new Vector3(0.02f, 1f, 0.02f);
                maxScale = new Vector3(0.05f, 1f, 0.05f);
                break;
            // Sizes without their own case use the medium scales.
            default:
            case MonsterSize.Medium:
                startScale = new Vector3(0.030f, 1f, 0.030f);
                maxScale = new Vector3(0.05f, 1f, 0.05f);
                break;
            case MonsterSize.Large:
                startScale = new Vector3(0.035f, 1f, 0.035f);
                maxScale = new Vector3(0.055f, 1f, 0.055f);
                break;
            case MonsterSize.Boss:
                startScale = new Vector3(0.055f, 1f, 0.055f);
                maxScale = new Vector3(0.075f, 1f, 0.075f);
                break;
        }

        Vector3 scale = Vector3.Lerp(startScale, maxScale, Mathf.Clamp01((levelsUp - 1) / 6.0f));


        spawnTransform.localScale = Vector3.one;

        Transform monsterTransform = spawnTransform.GetChild(0);
        Vector3 position = spawnTransform.GetChild(0).localPosition;

        monsterTransform.localScale = scale;
        position.y = scale.z * 5 + position.y;
        monsterTransform.localPosition = position;

        // set sprite palette
        SpriteAnimator animator = spawnTransform.GetComponent<SpriteAnimator>();
        animator.CurrentImageSet = monsterType.SpriteImageSet;
        animator.CurrentPalette = monsterType.SpritePalette;
        animator.PrefixFront = monsterType.SpritePrefix;
        // Side and rear sprite prefixes fall back to the front prefix when they are empty.
        animator.PrefixSide = monsterType.SpritePrefixSide == string.Empty ? monsterType.SpritePrefix : monsterType.SpritePrefixSide;
        animator.PrefixRear = monsterType.SpritePrefixRear == string.Empty ? monsterType.SpritePrefix : monsterType.SpritePrefixRear;

        monster.BattleRow = slot.Row;
        monster.BattlePosition = slot.Position;




        spawnTransform.transform.parent = party.transform;
        MonsterController controller = spawnTransform.GetComponent<MonsterController>();
        controller.Creature = monster;
        controller.SingleRow = slot.SingleRow;

        // The local position within the party comes from the controller's layout for the monster's
        // row and position.
        spawnTransform.localPosition = controller.PartyPosition(monster.BattleRow, monster.BattlePosition);
        spawnTransform.rotation = Quaternion.identity;

        monster.Object = spawnTransform.gameObject;
        return monster;
    }

    /// <summary>
    /// Counts monster groups, meaning the children of every floor's Monsters container, not
    /// individual monsters.
    /// </summary>
    public int GetMonsterCount()
    {
        int count = 0;
        foreach(Transform tower in m_floorTransforms)
        {
            count += tower.FindChild("Monsters").childCount;
        }
        return count;
    }

    public Transform GetDynamicObjects(int floor)
    {
        return m_floorTransforms[floor].FindChild("DynamicObjects");
    }

    public Transform GetMonsters(int floor)
    {
        return m_floorTransforms[floor].FindChild("Monsters");
    }

    /// <summary>
    /// Maps the point through GetTowerFloorIndex, so a point on a shared top floor activates tower
    /// 0's slot.
    /// </summary>
    public void ActivateFloor(Point pos)
    {
        int index = GetTowerFloorIndex(pos);
        ActivateFloor(index);
    }

    /// <summary>
    /// Enables the children of StaticObjects and Monsters; DynamicObjects are left unchanged.
    /// </summary>
    public void ActivateFloor(int floor)
    {
        Transform floorTransform = m_floorTransforms[floor];

        Transform dungeon = floorTransform.FindChild("StaticObjects");
        foreach (Transform child in dungeon)
        {
            child.gameObject.SetActive(true);
        }

        Transform monsters = floorTransform.FindChild("Monsters");
        foreach (Transform child in monsters)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void DeactivateFloor(Point pos)
    {
        int index = GetTowerFloorIndex(pos);
        DeactivateFloor(index);
    }

    /// <summary>
    /// Does nothing while any player stands on that floor slot, so the floor a player occupies is
    /// never hidden.
    /// </summary>
    public void DeactivateFloor(int floor)
    {
        foreach (Transform player in Players)
        {
            int index = GetTowerFloorIndex(player.GetComponent<GridTransform>().Position);
            if (index == floor)
            {
                UnityEngine.Debug.LogWarning("FLOOR OCCUPIED");
                return;
            }
        }

        Transform floorTransform = m_floorTransforms[floor];

        Transform dungeon = floorTransform.FindChild("StaticObjects");
        foreach (Transform child in dungeon)
        {
            child.gameObject.SetActive(false);
        }

        Transform monsters = floorTransform.FindChild("Monsters");
        foreach (Transform child in monsters)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Activates each floor slot that holds a player and deactivates all others. Players are mapped
    /// through GetTowerFloorIndex, so a player on a shared top floor activates tower 0's slot.
    /// </summary>
    void SetActiveFloors()
    {
        bool[] floorsActive = new bool[m_floors.Count];

        foreach(Transform player in Players)
        {
            int index = GetTowerFloorIndex( player.GetComponent<GridTransform>().Position);
            floorsActive[index] = true;
        }

        for (int i = 0; i < floorsActive.Length; i++)
        {
            if (floorsActive[i])
            {
                ActivateFloor(i);
            }
            else
            {
                DeactivateFloor(i);
            }
        }

    }

    /// <summary>
    /// Removes the tower and floor offsets by modulo. Example: Width 16 and x 20 give 20 % 17 = 3.
    /// FloorToWorld reverses this: tower 1 and x 3 give 20.
    /// </summary>
    public Point WorldToFloor(Point p)
    {
        int x = p.X % (Width + 1);
        int y = p.Y % (Height + 1);
        return new Point(x, y);
    }

    public Point FloorToWorld(int tower, int floor, Point p)
    {
        int x = p.X + tower * (Width + 1);
        int y = p.Y + floor * (Height + 1);
        return new Point(x, y);
    }

    /// <summary>
    /// Returns startPoint if no item occupies it. Otherwise it returns the nearest free reachable
    /// cell on the same floor by straight-line distance, or startPoint when no cell is free. Map
    /// cells are first converted to world points with the row flip.
    /// </summary>
    Point FindEmptyTile(Point startPoint)
    {
        BlockGridManager grid = GetComponent<BlockGridManager>();

        GameObject obj = grid.FindObjects(startPoint, GameManager.Layers.ItemMask).FirstOrDefault();
        if (null == obj)
        {
            return startPoint;
        }

        DungeonGenerator.Map floor = GetFloor(startPoint);
        int f = GetFloorIndex(startPoint);
        int t = GetTowerIndex(startPoint);

        List<Point> open = floor.ReachableLocations.ToList().ConvertAll(p=> FloorToWorld(t,f,new Point(p.X,floor.Height - 1 - p.Y)));

        open.RemoveAll(p => grid.FindObjects(p, GameManager.Layers.ItemMask).Count != 0);
        if (open.Count() == 0)
        {
            return startPoint;
        }
        Comparison<Point> dist = delegate(Point p0, Point p1)
        {
            float dist0 = (p0 - startPoint).GetLength();
            float dist1 = (p1 - startPoint).GetLength();

            return dist0.CompareTo(dist1);
        };
        open.Sort(dist);

        return open.First();
}

    /// <summary>
    /// For each party with no living members, places a tombstone holding its active members at the
    /// nearest free tile. The tombstone is parented to that floor's DynamicObjects, so it is saved
    /// and reloaded through the Tombstone template.
    /// </summary>
    public void CreateTombstone()
    {
        foreach (Transform player in Instance.Players)
        {
            Party partyComponent = player.GetComponent<PartyComponent>().Party;
            if (partyComponent.NumLivingMembers == 0)
            {
                Point location = player.GetComponent<GridTransform>().Position;
                Point newLocation = FindEmptyTile(location);
                Transform target = Instantiate(TombstoneTemplate, new Vector3(newLocation.X,0,newLocation.Y), player.rotation) as Transform;
                Tombstone tombstone = target.GetComponent<Tombstone>();
                tombstone.Characters = new List<Character>(partyComponent.ActiveMembers.Cast<Character>());

                int floor = GetTowerFloorIndex(location);
                Transform dynamicObjects = m_floorTransforms[floor].FindChild("DynamicObjects");
                target.parent = dynamicObjects;
            }
        }
    }

    #endregion

    #region Transform lookup

    /// <summary>
    /// Uses the same tower-major index as m_floors.
    /// </summary>
    public Transform GetFloorTransform(int tower, int floor)
    {
        return m_floorTransforms[floor + tower * NumFloors];
    }

    #endregion
}
