/*
 * Tracks each registered grid object's cell and which cells a player has visited, and carries out
 * moves between cells. Movers register themselves. MoveTo checks the target cell for blockers,
 * then fires OnExit and OnEnter, updates the mover's position and visited flag, and fires
 * OnEntered. Validate throws when two creature-layer objects share a cell. Reset must run before
 * Register, MoveTo or HasVisited, because it creates the mover list and the visited array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one step of motion: the current cell and facing copied from the grid, plus the target cell
/// and facing to interpolate toward. Grid Y maps to world Z.
/// </summary>
internal class MotionState
{
	public MotionState (GridTransform grid)
	{
		isMoving = false;
		lerp = 0.0f;
		nextGridPosition = currentGridPosition = grid.Position;
		nextGridDirection = currentGridDirection = grid.Direction;
	}
	
	public bool isMoving;
	public float lerp;
	
	public Point nextGridPosition;
	public Point currentGridPosition;

	public GridDirection nextGridDirection;
	public GridDirection currentGridDirection;

	public Vector3 nextPosition {
		get { return new Vector3(nextGridPosition.X, 0.0f, nextGridPosition.Y);}
	}
	public Vector3 currentPosition {
		get { return new Vector3(currentGridPosition.X, 0.0f, currentGridPosition.Y);}
	}
	public Quaternion nextDirection {
		get { return GridTransform.DirectionToQuaternion(nextGridDirection);}
	}
	public Quaternion currentDirection {
		get { return GridTransform.DirectionToQuaternion(currentGridDirection);}
	}
}

public class BlockGridManager : MonoBehaviour
{	
	public delegate void MovedEvent(GridTransform obj, Point pos);
	
	public event MovedEvent OnExit;
	public event MovedEvent OnEnter;
	public event MovedEvent OnEntered;
	
	public bool LoggingEnabled;
	
	public bool ShowObjects;
	
	List<GridTransform> m_movers;
	
	int m_width;
	int m_height;
	
	bool[] m_visited;
	
	public bool[] Visibility {
		get { return m_visited;}
		set{m_visited = value;}
	}
	
	
	public bool HasVisited(Point p)
	{
		// Cells are stored row by row: with width 10, point (3, 2) is index 3 + 10*2 = 23.
		return m_visited[p.X + m_width * p.Y];
	}
	
	public void Reset(int w, int h)
	{
		m_width = w;
		m_height = h;
		m_movers = new List<GridTransform>();
		m_visited = new bool[m_width * m_height];
	}
	
	[ContextMenu("Set All Visited")]
	public void AllVisited()
	{
		for (int i =0; i < m_width*m_height; ++i) {
			m_visited[i] = true;
		}
	}
	
	[ContextMenu("Reset All Visited")]
	public void SetAllVisited()
	{
		for (int i =0; i < m_width*m_height; ++i) {
			m_visited[i] = false;
		}
	}
	
	public void Register(GridTransform mover)
	{
		if (mover == null) {
			throw new Exception("Grid transform is null");
		}
		
		m_movers.Add(mover);
		// Only objects tagged Player mark their starting cell as visited.
		if (mover.CompareTag("Player")) {			
			m_visited[mover.Position.X + m_width * mover.Position.Y] = true;
		}
		Validate();
	}
	
	public void Unregister(GridTransform mover)
	{
		bool removed = m_movers.Remove(mover);
		if (!removed) {
			Debug.LogError(string.Format("Error: unregister failed: {0}", mover));
		}
	}

	void OnDrawGizmos()
	{
		if (ShowObjects && null != m_movers) {
			foreach (var obj in m_movers) {
				Gizmos.DrawWireSphere(new Vector3(obj.Position.X, 0.0f, obj.Position.Y), 0.25f);
				Gizmos.DrawWireCube(obj.transform.position, new Vector3(0.5f, 0.5f, 0.5f));
			}
		}
	}
	
	public IEnumerable<GameObject> AllObjectInLayer(int layerMask)
	{
		foreach (var obj in m_movers) {
			// Tests the object's layer bit against the mask: an object on layer 8 matches only if
			// bit 1<<8 = 256 is set.
			if (((1 << obj.gameObject.layer) & layerMask) != 0) {
				yield return obj.gameObject;
			}	
		}
	}
	
	public List<GameObject> FindObjects (Point pos)
	{
		List<GameObject> ret = new List<GameObject>();
		foreach (var obj in m_movers) {
			if (pos == obj.Position) {
				ret.Add(obj.gameObject);
			}
		}
		return ret;	
	}
	
	public List<GameObject> FindObjects (Point pos, GameManager.Layers layermask)
	{
		List<GameObject> ret = new List<GameObject>();
		foreach (var obj in m_movers) {
			int objBit = 1 << obj.gameObject.layer;
			if (((int)layermask & objBit) != 0 && pos == obj.Position) {
				ret.Add(obj.gameObject);
			}
		}
		return ret;	
	}

	
	public GameObject MoveTo (GridTransform mover, Point fromPos, Point toPos)
	{
		// The move is refused, and the blocking object returned, if the target cell holds another
		// object that forbids monsters while the mover has MonsterWander, or one on the mover's
		// own layer, or a solid item.
		foreach (var obj in m_movers) {
			if (obj != mover && obj.Position == toPos) {
				if (obj.MonsterCannotEnter && mover.gameObject.GetComponent<MonsterWander>() != null) {
					return obj.gameObject;
				} else if (obj.gameObject.layer == mover.gameObject.layer || obj.gameObject.layer == (int)GameManager.Layers.SolidItem) {
					return obj.gameObject;
				}
			}
		}
		
		Validate();
		if (OnExit != null) {
			if (LoggingEnabled) {
				Debug.Log(mover + " exited " + fromPos);
				
			}
			OnExit(mover, fromPos);
		}
		if (OnEnter != null) {
			if (LoggingEnabled) {
				Debug.Log(mover + " enter " + toPos);
			}
			OnEnter(mover, toPos);
		}
		// The position changes only after OnExit and OnEnter, so their handlers still see the
		// mover at fromPos, while OnEntered sees it at toPos.
		mover.Position = toPos;
		if (mover.CompareTag("Player")) {
			m_visited[toPos.X + m_width * toPos.Y] = true;
		}
		Validate();
		if (OnEntered != null) {
			if (LoggingEnabled) {
				Debug.Log(mover + " entered " + toPos);
			}
			OnEntered(mover, toPos);
		}
		// Null tells the caller the move took place.
		return null;
	}
	
	
	void Validate()
	{
		for (int i = 0; i < m_movers.Count; ++i) {
			for (int j = 0; j < m_movers.Count; ++j) {
				// Only pairs on the creature layer are checked, so objects on other layers may
				// share a cell.
				if (i != j && 
				    m_movers[i].gameObject.layer == (int)GameManager.Layers.Creature && 
				    m_movers[i].Position == m_movers[j].Position && 
				    m_movers[i].gameObject.layer == m_movers[j].gameObject.layer) {
					throw new Exception(string.Format("Error: two objects in one place: {0} & {1} ({2})", m_movers[i], m_movers[j], m_movers[i].Position));
				}
			}
		}
	}
}
