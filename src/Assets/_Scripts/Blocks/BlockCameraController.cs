/*
 * Keeps the camera behind the active player in adventure mode. Each frame it eases the follow
 * distance toward BattleOffset during battle or Offset otherwise, then reassigns Player so that
 * the setter places the camera that distance back along the player's facing, plus FixedOffset. The
 * first child's light is switched on only between this camera's culling and the end of its render.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class BlockCameraController : MonoBehaviour
{
	Transform m_player;
	float m_offset;

	public float Offset = 0.5f;
	public float BattleOffset = 0.5f;
	public float ZoomSpeed = 1.0f;
	public Vector3 FixedOffset = Vector3.zero;

	public Transform Player {
		get { return m_player;}
		set {m_player = value;
			if (null != Player) {
				transform.position = Player.position - Player.forward * m_offset + FixedOffset;
				transform.rotation = Player.rotation;
			}
		}
	}


	void Start ()
	{
		m_offset = Offset;
	}
	
	void OnPreCull()
	{
		transform.GetChild(0).light.enabled = true;
	}
	
	void OnPostRender()
	{
		transform.GetChild(0).light.enabled = false;
	}

	void Update ()
	{
		if (Game.CurrentMode != GameMode.Adventure) {
			return;
		}
		
		if (null == Player && null != Dungeon.Instance) {
			Player = Dungeon.Instance.GetActivePlayer();
		}

		if (TurnManager.Instance.Mode == TurnManager.TurnModes.Battle) {
			m_offset = Mathf.Lerp(m_offset, BattleOffset, Mathf.Clamp01(Time.deltaTime * ZoomSpeed));
		} else {
			m_offset = Mathf.Lerp(m_offset, Offset, Mathf.Clamp01(Time.deltaTime * ZoomSpeed));
		}
		// The self-assignment is needed: the setter is what repositions the camera using the newly
		// interpolated m_offset.
		Player = Player;
		if (Dungeon.Instance) {
			transform.FindChild("Light").light.intensity = 1.0f;
			transform.FindChild("Light").light.range = Dungeon.Instance.Style.Environment.AmbientLight + 1.5f;
		}
	}
}
