/*
 * Switches the main camera between players, one queued request at a time. TransitionTo enqueues a
 * target. When no transition is running, Update dequeues it and either assigns it at once or
 * points SecondCamera at it and slides the two viewports by m_transition until it reaches 1. After
 * that, the main camera follows the new player.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraTransitionManager : MonoBehaviour
{
	public Camera SecondCamera;

	public Transform Player;
	public Transform NextPlayer;
	
	public float TransitionSpeed = 0.0f;
	public  bool  VerticalTransition;

	private float m_transition;
	
	Queue<Transform> m_queue;
	
	void Start ()
	{
		m_queue = new Queue<Transform>();
	}
	
	void Update ()
	{
		if (null == Player) {
			Player = GetComponent<BlockCameraController>().Player;
		}

		if (null == NextPlayer && m_queue.Count > 0) {
			var player = m_queue.Dequeue();
			if (null == Player) {
				SetMainCamera (player);
			} else if (player != Player) {
				StartTransition (player);
			}
		} else if (null == NextPlayer) {
			// With nothing pending, the second camera is detached and disabled.
			SecondCamera.GetComponent<BlockCameraController>().Player = null;
			SecondCamera.enabled = false;
		} else if (NextPlayer != null) {
			SetCameraRect();
			
			m_transition += Time.deltaTime * TransitionSpeed;
			// A speed of zero finishes the transition in the same frame.
			if (TransitionSpeed == 0.0f) {
				m_transition = 1.0f;
			}
			if (m_transition >= 1.0f) {
				SetMainCamera (NextPlayer);
			}
		}
		
	}
	
	void SetCameraRect()
	{
		if (VerticalTransition) {
			GetComponent<CameraRatioEnforcer>().Offset = new Vector2(0.0f, m_transition);
			// The second camera's offset trails by one: at transition 0.3, the main view is
			// shifted 0.3 and the second view -0.7.
			SecondCamera.GetComponent<CameraRatioEnforcer>().Offset = new Vector2(0.0f, m_transition - 1.0f);
		} else {
			GetComponent<CameraRatioEnforcer>().Offset = new Vector2(m_transition, 0.0f);
			SecondCamera.GetComponent<CameraRatioEnforcer>().Offset = new Vector2(m_transition - 1.0f, 0.0f);
		}
	}
	
	void SetMainCamera (Transform player)
	{
		Player = player;
		NextPlayer = null;
		GetComponent<CameraRatioEnforcer>().Offset = new Vector2(0.0f, 0.0f);
		GetComponent<BlockCameraController>().Player = Player;
	}
	
	void StartTransition (Transform nextPlayer)
	{		
		m_transition = 0.0f;
		NextPlayer = nextPlayer;
		SecondCamera.GetComponent<BlockCameraController>().Player = nextPlayer;
		SecondCamera.enabled = true;
		SetCameraRect();
	}
	
	public void TransitionTo(Transform player)
	{
		if (Player != player) {
			m_queue.Enqueue(player);
		}
	}
}
