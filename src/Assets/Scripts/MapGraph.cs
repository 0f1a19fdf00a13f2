using System;
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;

namespace DungeonGenerator {
    /// <summary>
    /// Defines a graph that represents the connectivity of rooms, halls, and doors in the map.
    /// </summary>
    public class MapGraph {
        /// <summary>
        /// Shared by NewNode and AddTeleporter, so ids stay unique across every node this graph
        /// creates.
        /// </summary>
        public int NextId;

        private Map m_map;
        private List<MapNode> m_openNodes;
        private List<MapNode> m_nodes;
        private List<MapNode> m_collapsedNodes;

        private bool startedCollapse;

        /// <summary>
        /// Stays set across StepCollapse calls while the node keeps absorbing neighbours. It is
        /// null once the node is closed.
        /// </summary>
        public MapNode m_currentNode;
        private int m_cnt;
        private List<MapNode> m_bridges;
        public List<Edge> m_allBridges;

        public MapGraph(Map map) {
            m_map = map;
            m_openNodes = new List<MapNode>();
            m_nodes = new List<MapNode>();
            m_collapsedNodes = new List<MapNode>();
        }

        public List<MapNode> Nodes {
            get { return m_nodes; }
        }

        public List<MapNode> OpenNodes {
            get { return m_openNodes; }
        }

        public List<MapNode> CollapsedNodes {
            get { return m_collapsedNodes; }
        }

        public enum MapNodeType {
            Start,
            End,
            Room,
            Door,
            Hall,
            Teleporter,
        }

        public class MapNode {
            //stuff for basic mapgraph
            public int Id;
            
            public MapNodeType Type;

            public Point Position;
            public List<MapNode> Edges;
            public List<Point> Points;

            //stuff for evaluating stuffs
            public int Distance;
            public int MainPathDepth;
            public bool TeleportLocation;
            public VisitState State;

            public override string ToString() {
                return "[MapNode: " + Type.ToString() + ", " + Id + "]";
            }
        }

        public enum VisitState {
            White,
            Gray,
            Black,
        }

        /// <summary>
        /// Builds one node per open cell (start, end, room or hall) and one door node per door, linking the cells that open onto each other
        /// </summary>
        public void BuildGraph() {
            // Keyed by position so neighbour lookup is a single dictionary hit. Solid cells get no
            // node.
            var cellNodes = new Dictionary<Point, MapNode>();
            foreach (Point p in m_map.CellLocations) {
                if (m_map[p].IsSolid) {
                    continue;
                }

                MapNodeType type = m_map.Rooms.Exists(r => r.Contains(p)) ? MapNodeType.Room : MapNodeType.Hall;
                // The first special cell is always the start and must exist. A cell that is both
                // start and exit becomes Start.
                if (m_map.SpecialCells[0].Location == p) {
                    type = MapNodeType.Start;
                } else if (m_map.SpecialCells.Exists(sc => sc.Type == SpecialCellType.Exit && sc.Location == p)) {
                    type = MapNodeType.End;
                }
                cellNodes[p] = NewNode(type, p);
            }

            //link each cell to its east and south neighbours, through a door node where there is a door
            foreach (MapNode u in cellNodes.Values.ToList()) {
                // Only east and south are checked, so each adjacent pair is linked once. West and
                // north links come from the other cell's pass.
                foreach (Direction dir in new[] { Direction.East, Direction.South }) {
                    MapNode v;
                    Cell cell = m_map[u.Position];
                    // A solid or missing neighbour has no node, so no link is made.
                    if (!cellNodes.TryGetValue(m_map.MoveTo(u.Position, dir), out v)) {
                        continue;
                    }

                    if (cell.HasDoor(dir)) {
                        // The door node sits at u and lists v second. RemoveDoor and
                        // RemoveExtraDoors rely on Points[0] to Points[1] giving the door's
                        // direction.
                        MapNode door = NewNode(MapNodeType.Door, u.Position);
                        door.Points.Add(v.Position);
                        door.Edges.Add(u);
                        door.Edges.Add(v);
                        u.Edges.Add(door);
                        v.Edges.Add(door);
                    } else if (!cell.HasWall(dir)) {
                        u.Edges.Add(v);
                        v.Edges.Add(u);
                    }
                }
            }
        }

        private MapNode NewNode(MapNodeType type, Point p) {
            MapNode node = new MapNode {
                Id = NextId++,
                Type = type,
                Position = p,
                Edges = new List<MapNode>(),
                Points = new List<Point> { p }
            };
            m_nodes.Add(node);
            return node;
        }

        //Collapses cells into rooms, doors, halls, start, and end nodes
        private void SetupCollapse() {
            startedCollapse = true;
            // New nodes start White, the enum's zero value. The start node is found by position
            // and must exist, or the next line throws.
            m_openNodes = new List<MapNode>();
            SpecialCell startCell = m_map.SpecialCells[0];
            MapNode startNode = m_nodes.Find(n => n.Position == startCell.Location);
            startNode.State = VisitState.Gray;
            m_openNodes.Add(startNode);
        }

        public void StepCollapse() {
            if (!startedCollapse) {
                SetupCollapse();
            }

            if (m_currentNode == null && m_openNodes.Count > 0) {
                //pop open node off queue
                do {
                    // Takes from the end, so open nodes are handled last-in first-out.
                    m_currentNode = m_openNodes.Last();
                    m_openNodes.RemoveAt(m_openNodes.Count - 1);
                } while (m_openNodes.Count > 0 && m_currentNode != null && m_currentNode.State == VisitState.Black);
            }

            if (m_currentNode != null) {
                bool collapsed = false;

                //visit neighbours
                for (int i = 0; i < m_currentNode.Edges.Count; i++) {
                    MapNode neighbour = m_currentNode.Edges[i];

                    //collapse graph if neighbouring nodes are the same type
                    if (neighbour.Type == m_currentNode.Type) {
                        //remap this node to other node's neighbours
                        foreach (MapNode nn in neighbour.Edges) {
                            // Redirects each of the neighbour's other links to the current node,
                            // dropping the link instead where it would duplicate one already
                            // there.
                            if (m_currentNode != nn) {
                                int nn_index = nn.Edges.IndexOf(neighbour);
                                if (!nn.Edges.Contains(m_currentNode)) {
                                    nn.Edges[nn_index] = m_currentNode;
                                } else {
                                    nn.Edges.RemoveAt(nn_index);
                                }
                            }
                        }

                        //add unique neighbours from other node to this node
                        foreach (MapNode nn in neighbour.Edges) {
                            if (nn != m_currentNode && !m_currentNode.Edges.Contains(nn)) {
                                m_currentNode.Edges.Add(nn);
                            }
                        }

                        m_openNodes.Remove(neighbour);
                        // Drops the self-link left by the merge.
                        m_currentNode.Edges.Remove(neighbour);

                        m_currentNode.Points = m_currentNode.Points.Union(neighbour.Points).ToList();

                        collapsed = true;
                        // Edges was just changed, so the scan stops. The current node stays set,
                        // and the next step rescans its grown edge list.
                        break;
                    } else {
                        //open neighbour for collapsing if it is white
                        if (neighbour.State == VisitState.White) {
                            m_openNodes.Add(neighbour);
                            neighbour.State = VisitState.Gray;
                        }
                    }
                }

                // A node is closed only when no neighbour shares its type. CollapsedNodes
                // therefore holds one node per merged region.
                if (!collapsed) {
                    //close node
                    m_collapsedNodes.Add(m_currentNode);
                    m_currentNode.State = VisitState.Black;

                    m_currentNode = null;
                }
            }
        }

        /// <summary>
        /// Collapses starting from the first special cell that was generated. Only works for the main graph (not branch graphs)
        /// </summary>
        public void CollapseGraph() {
            SetupCollapse();

            //iterate on the graph
            while (m_currentNode != null || m_openNodes.Count > 0) {
                StepCollapse();
            }
        }

        /// <summary>
        /// Removes the first occurence of a leaf node in the graph
        /// </summary>
        /// <returns><c>true</c> if a leaf wss pruned, <c>false</c> otherwise.</returns>
        public bool PruneLeaf() {
            MapNode leaf = null;
            MapNode parent = null;

            //find first leaf node
            foreach (MapNode node in m_collapsedNodes) {
                // A leaf has one edge, and its neighbour has exactly two. After removal the parent
                // may become the next leaf, so A–B–C with C a leaf folds C into B, then B into A
                // if A has two edges.
                if (node.Edges.Count == 1 && node.Edges[0].Edges.Count == 2) {
                    parent = node.Edges[0];
                    leaf = node;
                    break;
                }
            }

            if (leaf != null) {
                m_collapsedNodes.Remove(leaf);

                //other consumes the leaf
                parent.Points.AddRange(leaf.Points);
                // Only the parent's link is removed; the leaf leaves the collapsed list with its
                // own edge list intact.
                parent.Edges.Remove(leaf);

                return true;
            }

            return false;
        }

        public void PruneGraph() {
            // Repeats until no node matches the leaf rule.
            while (PruneLeaf()) {
                //repeatedly prunes collapsed graph
            }
        }

        /// <summary>
        /// Removes doors that connect to no other nodes. Needed if the graph is asymmetric
        /// </summary>
        public void RemoveDeadDoorNodes() {
            for (int i = 0; i < CollapsedNodes.Count; i++) {
                MapNode node = CollapsedNodes[i];
                // A door with one edge leads nowhere. It is unlinked from its only neighbour and
                // dropped.
                if (node.Type == MapNodeType.Door && node.Edges.Count == 1) {
                    node.Edges[0].Edges.Remove(node);
                    CollapsedNodes.Remove(node);
                }
            }
        }

        /// <summary>
        /// Removes extra doors connecting to rooms
        /// </summary>
        public void RemoveExtraDoors() {
            for (int i = 0; i < CollapsedNodes.Count; i++) {
                if(i < 0) {
                    i = 0;
                }
                
                MapNode node = CollapsedNodes[i];
                IEnumerable<MapNode> roomDoors = node.Edges.Where(e => e.Type == MapNodeType.Door);
                if (roomDoors.Count() > 1) {
                    // Groups this node's doors by the node on their far side. Wherever several
                    // doors reach the same neighbour, all but one are removed.
                    Dictionary<MapNode, List<MapNode>> neighbourOverlap = new Dictionary<MapNode, List<MapNode>>();
                    //gather number of doors that connect to the same neighbour
                    foreach (MapNode door in roomDoors) {
                        if (door.Edges.Count > 1) {
                            // A door has two edges; the far side is whichever one is not this
                            // node.
                            MapNode neighbour = door.Edges[0] != node ? door.Edges[0] : door.Edges[1];

                            if (!neighbourOverlap.ContainsKey(neighbour)) {
                                neighbourOverlap[neighbour] = new List<MapNode>();
                            }

                            neighbourOverlap[neighbour].Add(door);
                        }
                    }

                    //remove extra doors
                    foreach (var nn in neighbourOverlap.Values) {
                        while (nn.Count > 1)
                        {
                            MapNode doorToRemove = nn.FromArray();
                            nn.Remove(doorToRemove);

                            Point p0 = doorToRemove.Points[0];
                            Point p1 = doorToRemove.Points[1];
                            Direction dir = Map.GetDirection(p0, p1);
                            Direction oppDir = Map.GetOppositeDirection(dir);

                            // Both cells store the door, so both sides are cleared using opposite
                            // directions.
                            m_map[p0].ClearDoor(dir);
                            m_map[p1].ClearDoor(oppDir);

                            // Unlinks the door from both ends before it leaves the collapsed list.
                            doorToRemove.Edges[0].Edges.Remove(doorToRemove);
                            doorToRemove.Edges[1].Edges.Remove(doorToRemove);

                            CollapsedNodes.Remove(doorToRemove);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Adds a teleporter that connects t0 at p0 to t1 at p1
        /// </summary>
        public void AddTeleporter(MapNode t0, Point p0, MapNode t1, Point p1) {
            // The teleporter sits at p0 and records both ends. It is added to CollapsedNodes but
            // not Nodes.
            MapNode c = new MapNode {
                Id = NextId++,
                Type = MapNodeType.Teleporter,
                Position = p0,
                Edges = new List<MapNode>(),
                Points = new List<Point>()
            };

            c.Edges.Add(t0);
            t0.Edges.Add(c);

            c.Edges.Add(t1);
            t1.Edges.Add(c);

            c.Points.Add(p0);
            c.Points.Add(p1);

            CollapsedNodes.Add(c);
        }

        /// <summary>
        /// Adds a door to the graph
        /// </summary>
        public void AddDoor(MapNode n) {
            //check positions
            Point p0 = n.Points[0];
            // n must already hold two Points and two Edges, as BuildGraph's door nodes do. Only
            // the back-links from the neighbours are added here.
            Point p1 = n.Points[1];
            Direction dir = Map.GetDirection(p0, p1);
            Direction oppDir = Map.GetOppositeDirection(dir);

            m_map[p0].SetDoor(dir);
            m_map[p1].SetDoor(oppDir);
            n.Edges[0].Edges.Add(n);
            n.Edges[1].Edges.Add(n);
            CollapsedNodes.Add(n);
        }

        /// <summary>
        /// Removes the door from a graph
        /// </summary>
        public void RemoveDoor(MapNode n) {
            //check positions
            Point p0 = n.Points[0];
            Point p1 = n.Points[1];
            Direction dir = Map.GetDirection(p0, p1);
            Direction oppDir = Map.GetOppositeDirection(dir);

            m_map[p0].ClearDoor(dir);
            m_map[p1].ClearDoor(oppDir);
            // n keeps its own Edges and Points, so AddDoor can restore it later.
            n.Edges[0].Edges.Remove(n);
            n.Edges[1].Edges.Remove(n);
            CollapsedNodes.Remove(n);
        }

        #region FindBridge
        /// <summary>
        /// Finds the bridges in a graph: (assumption) edges that connect heavy visiting areas
        /// </summary>
        public struct Edge {
            public MapNode u;
            public MapNode v;
        }

        //traverses the collapsed graph and sets low and pre
        private void BridgeDfs(int[] pre, int[] low, int u, int v) {
            // pre is discovery order and low the smallest pre reachable from v's subtree. Every
            // edge must point into CollapsedNodes, or IndexOf returns -1 and the arrays throw.
            pre[v] = m_cnt++;
            low[v] = pre[v];

            //visit the nodes
            foreach (MapNode n in m_collapsedNodes[v].Edges) {
                int i = m_collapsedNodes.IndexOf(n);
                if (pre[i] == -1) {
                    //neighbour not visited. Visit it.
                    BridgeDfs(pre, low, v, i);
                    low[v] = Math.Min(low[v], low[i]);

                    //check to see if the mallee has high connectivity
                    if (low[i] == pre[i]) {
                        if (m_collapsedNodes[i].Type == MapNodeType.Door) {
                            m_bridges.Add(m_collapsedNodes[i]);
                        }
                        if (m_collapsedNodes[v].Type == MapNodeType.Door) {
                            m_bridges.Add(m_collapsedNodes[v]);
                        }
                        m_allBridges.Add(new Edge {
                            u = m_collapsedNodes[v],
                            v = m_collapsedNodes[i]
                        });
                    }
                } else if (i != u) {
                    low[v] = Math.Min(low[v], low[i]);
                }
            }
        }

        //checks if a node is valid to be a bridge
        private bool IsValidBridge(MapNode node) {
            // A door with a single edge is a dead end, not a link between areas.
            bool invalid = node.Edges.Count == 1;
            if (invalid) {
                return false;
            }

            return true;
        }

        //adds connected rooms that are no teleporters
        private void AddConnections(List<MapNode> nodes, MapGraph.MapNode node) {
            // Teleporters stop the walk, so the result is the area reachable on foot. A teleporter
            // root gives an empty list.
            if(!nodes.Contains(node) && node.Type != MapNodeType.Teleporter) {
                nodes.Add(node);

                foreach (MapGraph.MapNode neighbour in node.Edges) {
                    AddConnections(nodes, neighbour);
                }
            }
        }

        //gets the connected nodes if any
        public List<MapNode> FindConnections(MapNode root) {
            List<MapNode> nodes = new List<MapNode>();
            AddConnections(nodes, root);

            return nodes;
        }

        //finds edges that are bridges in the graph
        public List<MapNode> FindBridges() {
            m_bridges = new List<MapNode>();
            m_allBridges = new List<Edge>();

            //create and populate tables
            int[] pre = new int[m_collapsedNodes.Count];
            int[] low = new int[m_collapsedNodes.Count];
            // -1 marks a node as unvisited.
            for (int i = 0; i < pre.Length; i++) {
                pre[i] = -1;
                low[i] = -1;
            }

            //start from each node
            for (int i = 0; i < m_collapsedNodes.Count; i++) {
                if (pre[i] == -1) {
                    BridgeDfs(pre, low, i, i);
                }
            }

            // Invalid doors are dropped first, then duplicates, since a door can be recorded from
            // both of its edges.
            m_bridges.RemoveAll(b => !IsValidBridge(b));
            m_bridges = m_bridges.Distinct().ToList();

            return m_bridges;
        }
        #endregion

        #region Evaluate

        /// <summary>
        /// Finds the nodes in graph that are in the main path. Assumes that the graph has already been cleaned up.
        /// </summary>
        public List<MapNode> MainPath() {
            // Needs EvaluateGraph first, because it follows Distance. The result runs from End at
            // depth 0 to Start. It is empty if there is no End.
            List<MapNode> nodes = new List<MapNode>();

            MapNode last = null;

            //reset settings
            foreach (MapNode node in m_collapsedNodes) {
                node.MainPathDepth = -1;
                if (node.Type == MapNodeType.End) {
                    last = node;
                }
            }

            if (last != null) {
                MapNode cursor = last;
                cursor.MainPathDepth = 0;
                nodes.Add(cursor);

                //trace the path from the last cell
                while (cursor.Type != MapNodeType.Start) {
                    // Steps to the first neighbour that is closer to the root. If none exists
                    // before Start is reached, next is null and this throws.
                    MapGraph.MapNode next = cursor.Edges.Find(nn => nn.Distance < cursor.Distance);
                    next.MainPathDepth = cursor.MainPathDepth + 1;
                    cursor = next;
                    nodes.Add(cursor);
                }
            }

            return nodes;
        }

        private void BreadthFirst(Queue<MapNode> Q) {
            while (Q.Count > 0) {
                MapNode u = Q.Dequeue();
                foreach (var v in u.Edges) {
                    if (v.State == VisitState.White) {
                        // Distance counts hops from the root, so Start–Door–Room gives 0, 1 and 2.
                        v.Distance = u.Distance + 1;
                        v.State = VisitState.Gray;
                        // A node is flagged when reached through a teleporter or from an already
                        // flagged node.
                        v.TeleportLocation = u.Type == MapNodeType.Teleporter || u.TeleportLocation;
                        Q.Enqueue(v);
                    }
                }
                u.State = VisitState.Black;
            }
        }


        /// <summary>
        /// Performs a breadt first traversal on collpased graph, assigning distances to each node
        /// </summary>
        public void EvaluateGraph() {
            foreach (MapNode node in m_collapsedNodes) {
                node.Distance = 0;
                node.State = VisitState.White;
                // Nodes the traversal never reaches keep Distance 0.
                node.TeleportLocation = node.Type == MapNodeType.Teleporter;
            }

            Queue<MapNode> q = new Queue<MapNode>();

            // Index 0 is the root. Right after CollapseGraph it is the start node, which closes
            // first because no neighbour shares its Start type.
            m_collapsedNodes[0].State = VisitState.Gray;
            q.Enqueue(m_collapsedNodes[0]);

            BreadthFirst(q);
        }
        #endregion
    }
}
