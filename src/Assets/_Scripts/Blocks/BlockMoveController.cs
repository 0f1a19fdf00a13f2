/*
 * Animates one grid object by a single cell or a turn at a time. MoveTo and TurnTo start a motion
 * only when none is running. MoveTo casts a short ray and asks the grid manager to update the
 * logical position at once, while Update interpolates the transform over the following frames and
 * snaps it to the target at the end. Start registers with the dungeon's grid manager, and
 * OnDestroy unregisters.
 */
using UnityEngine;
using System;

[RequireComponent (typeof(GridTransform))]
public class BlockMoveController : MonoBehaviour
{
	private const float WorldScale = 1.0f;
	private BlockGridManager m_grid;
	private GridTransform m_gridTransform;
	
	MotionState m_state;

	/// <summary>
	/// Steps per second. With MovementSpeed 1 this gives 4, or 16 when the active player is
	/// automated, since automated play uses at least 4 before scaling.
	/// </summary>
	public float WorldSpeed {
		get {
			if (Dungeon.Instance.GetActivePlayer().GetComponent<PlayerController>().IsAutomated) {
				return 4.0f * Mathf.Max(FlowController.MovementSpeed, 4.0f);
			} else {
				return 4.0f * FlowController.MovementSpeed;
			}
		}
	}
	
	public GridTransform GridTransform {get {return m_gridTransform;}}
	
	// Use this for initialization
	void Start ()
	{
		m_gridTransform = GetComponent<GridTransform>();
		m_state = new MotionState(m_gridTransform);
		m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
		if (null == m_grid) {
			Debug.LogError("No grid manager found");
		}
		m_grid.Register(m_gridTransform);
	}
	
	void OnDestroy()
	{
		if (null != m_grid) {
			m_grid.Unregister(m_gridTransform);
		}
	}
	 
	// Update is called once per frame
	void Update () 
	{
		if (m_state.isMoving) {
			// lerp reaches 1 after 1/WorldSpeed seconds, e.g. 0.25 s at speed 4.
			m_state.lerp = Mathf.Clamp01(m_state.lerp + (Time.deltaTime * WorldSpeed));
			Vector3 pos = Vector3.Lerp(m_state.currentPosition, m_state.nextPosition, m_state.lerp);
			
			transform.localPosition = pos;
			transform.localRotation = Quaternion.Slerp(m_state.currentDirection, m_state.nextDirection, m_state.lerp);
						
			if (m_state.lerp >= 1.0f) {
				// MoveTo has already moved the logical position through the grid manager, so at
				// the end it must equal the target. A turn keeps the same cell, so it matches too.
				if (m_gridTransform.Position != m_state.nextGridPosition) {
					throw new Exception("Position not equal to next: " + m_gridTransform.Position + " vs. " + m_state.nextGridPosition);
				}
				
				m_gridTransform.Position = m_state.nextGridPosition;
				m_gridTransform.Direction = m_state.nextGridDirection;
				transform.rotation = m_state.nextDirection;
				transform.position = m_state.nextPosition;
				m_state.isMoving = false;
			}	
		}
	}
	
	private Vector3 RoundToInt(Vector3 v)
	{
		Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);
		v += new Vector3(0.5f * scale.x, 0.5f * scale.y, 0.5f * scale.z);
		v.x = Mathf.Floor(v.x);
		v.y = Mathf.Floor(v.y);
		v.z = Mathf.Floor(v.z);
		return v;
	}
	
	public bool MoveTo(GridDirection relativeDirection)
	{
		// Adds the relative turn to the current facing modulo 4; e.g. facing 3 plus relative 1
		// gives 0.
		GridDirection next = (GridDirection)(((int)m_gridTransform.Direction + (int)relativeDirection + 4) % 4);
		return MoveTo(GridTransform.DirectionToPoint(next));
	}
	
	public bool MoveTo(Point direction)
	{
		if (false == m_state.isMoving) {
			Point nextGridPosition = m_gridTransform.Position + direction;
			m_state = new MotionState(m_gridTransform);

			m_state.isMoving = true;
			m_state.nextGridPosition = nextGridPosition;
		
			if (m_state.isMoving) {		
				const float raycastRange = 1.0f;
				// The ray starts half a unit above the object and reaches one cell toward the
				// target. Any hit blocks the move unless the hit object's GridTransform is marked
				// InteractiveOnlyCollision.
				Ray ray = new Ray(transform.position + new Vector3(0.0f, 0.5f, 0.0f), m_state.nextPosition - m_state.currentPosition);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, raycastRange)) {
					m_state.isMoving = false;
					var grid = hit.collider.GetComponent<GridTransform>();
					if (null != grid && grid.InteractiveOnlyCollision)
					{
						m_state.isMoving = true;
					}
				}
			}
		
			if (m_state.isMoving) {
				// A non-null return is a blocker and cancels the move. Otherwise the grid position
				// has already changed.
				GameObject collider = m_grid.MoveTo(m_gridTransform, m_state.currentGridPosition, m_state.nextGridPosition);
				if (null != collider) {
					m_state.isMoving = false;
				}
			}
		}

		return (m_state.isMoving);
	}
	
	/// <summary>
	/// Starts a turn in place without checking for a running motion, and replaces any current one.
	/// </summary>
	public void ForceDirection(GridDirection newRotation)
	{		
		m_state = new MotionState(m_gridTransform);
		m_state.isMoving = true;
		m_state.nextGridDirection = newRotation;
	}

	public void ForceDirectionImmediate(GridDirection newRotation)
	{		
		m_gridTransform.Direction = newRotation;
		transform.rotation = GridTransform.DirectionToQuaternion(newRotation);
	}
	
	public bool TurnTo(GridDirection newRotation)
	{
		if (false == m_state.isMoving) {
			ForceDirection (newRotation);
		}
		
		return m_state.isMoving;
	}
	
	public bool Turn(int direction)
	{
		GridDirection next = (GridDirection)(((int)m_gridTransform.Direction + direction + 4) % 4);
		return TurnTo(next);
	}
	
	public void StopMoving()
	{
		m_state = new MotionState(m_gridTransform);
	}
	
	public bool IsMoving()
	{
		return (null != m_state) && m_state.isMoving;
	}
}
