/*
 * A singleton Unity component that keeps a queue of timed on-screen log lines plus an optional
 * block of status lines, and draws both in OnGUI. The static helpers go through Instance:
 * AddMessage does nothing without one, while the status and clear helpers use it directly. Update
 * drops the oldest message once its lifetime passes, timed from m_lastMsgTime. OnGUI fades and
 * shrinks that oldest line over the second half of its lifetime, and the lifetime gets shorter as
 * more messages queue up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageLog : MonoBehaviour
{
	public float LifetimeFadeRate = 0.3f; // percent/message to fade lifetime

	private float GetLifetime()
	{
		// With Lifetime 4 and rate 0.3, five queued messages give 4 / (1 + 3 * 0.3) ≈ 2.1 seconds,
		// while two or fewer keep the full 4.
		return Lifetime / (1 + Mathf.Max(0, m_messages.Count - 2) * LifetimeFadeRate);
	}

	private float GetFadeStart()
	{
		return GetLifetime() * 0.5f;
	}

	public static MessageLog Instance;

	public int DrawOrder = 0;
	public float Lifetime;
	public float FadeStart;
	public Vector2 Position;
	public float LineHeight;
	public float LineSpacing;

	/// <summary>
	/// This is when the current oldest message began its lifetime, not when the newest arrived.
	/// </summary>
	private float m_lastMsgTime = 0.0f;
	private List<LogMessage> m_messages = new List<LogMessage>();
	private List<LogMessage> m_statusMessages;

	public event Action<LogMessage> OnNewMessage;

	public static void AddMessage(string text)
	{
		MessageLog.AddMessage(text, Color.white);
	}

	public static void AddMessage(string text, Color color)
	{
		if (MessageLog.Instance)
		{
			MessageLog.Instance.AddNewMessage(text, color);
		}
	}

	public static void SetStatus(string status)
	{
		List<string> msg = new List<string>();
		msg.Add(status);
		MessageLog.Instance.SetStatusText(msg, Color.white);
	}

	public static void SetStatus(List<string> status)
	{
		MessageLog.Instance.SetStatusText(status, Color.white);
	}

	public static void SetStatus(string status, Color color)
	{
		List<string> msg = new List<string>();
		msg.Add(status);
		MessageLog.Instance.SetStatusText(msg, color);
	}

	public static void ClearStatus()
	{
		MessageLog.Instance.ClearStatusText();
	}

	public static void ClearMessages()
	{
		MessageLog.Instance.m_messages.Clear();
	}

	public void AddNewMessage(string text, Color color)
	{
		// The clock restarts only for an empty log, so adding a message never extends the life of
		// the ones already queued.
		if (m_messages.Count == 0)
		{
			m_lastMsgTime = Time.time;
		}

		LogMessage msg = new LogMessage();
		msg.Time = Time.time;
		// The stored text already carries its color markup, which is why OnGUI draws it under a
		// plain white tint.
		msg.Text = GameUI.FormatColor(text, color);
		msg.Color = color;

		m_messages.Add(msg);

		if (OnNewMessage != null)
		{
			OnNewMessage(msg);
		}
	}

	public void SetStatusText(List<string> msg, Color color)
	{
		// Each call replaces the whole status block rather than appending to it.
		m_statusMessages = new List<LogMessage>();
		foreach (string s in msg)
		{
			LogMessage logMsg = new LogMessage();
			logMsg.Time = Time.time;
			logMsg.Text = s;
			logMsg.Color = color;
			m_statusMessages.Add(logMsg);
		}
	}

	public void ClearStatusText()
	{
		m_statusMessages = null;
	}

	void Awake()
	{
		// Later copies destroy themselves, so Instance stays the first one created.
		if (null != Instance)
		{
			Destroy(gameObject);
			return;
		}

		m_messages = new List<LogMessage>();

		Instance = this;
	}

	void Update()
	{
		// At most one message is removed per frame, and the reset gives the next oldest a full
		// lifetime from now.
		if (m_messages.Count > 0 && (Time.time - m_lastMsgTime) >= GetLifetime())
		{
			m_messages.RemoveAt(0);
			m_lastMsgTime = Time.time;
		}
	}

	void OnGUI()
	{
		GameUI.Setup();
		GUI.depth = DrawOrder;
		Vector2 position = Position;
		for (int i = 0; i < m_messages.Count; ++i)
		{
			LogMessage message = m_messages[i];
			float alpha = 1.0f;
			float height = LineSpacing;

			// logs fade away
			if (i == 0)
			{
				// With lifetime 4 and fade start 2, at 3 seconds alpha is 1 - (3 - 2) / (4 - 2) =
				// 0.5, and the row's spacing halves so the lines below move up.
				alpha = 1.0f - Mathf.Clamp01((Time.time - m_lastMsgTime - GetFadeStart()) / (GetLifetime() - GetFadeStart()));
				height *= alpha;
			}

			position.y += height;
			GUI.color = new Color(1, 1, 1, alpha);
			GameUI.Label(new Rect(position.x, position.y, 320, LineHeight), message.Text);
		}
		GUI.color = Color.white;

		if (m_statusMessages != null)
		{
			float y = 120;
			if (Game.CurrentMode == GameMode.Adventure && TurnManager.Instance.Mode == TurnManager.TurnModes.Battle)
			{
				// In battle the block is anchored at the bottom: three lines at spacing 16 start
				// at y = 136.
				y = 184 - LineSpacing * m_statusMessages.Count;
			}

			foreach (LogMessage msg in m_statusMessages)
			{
				GameUI.CenteredLabel(160, y, msg.Text);
				y += LineSpacing;
			}
		}
	}
}
