/*
 * Initializes the Steam API when its object wakes and keeps the latest instance in a static field,
 * so other code can read StatsAndAchievements and Initialized. It pumps Steam callbacks each frame
 * only if initialization succeeded.
 */
using System.Text;
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal class SteamManager : MonoBehaviour
{
	public const int AppId = 0;

	private static SteamManager m_instance;

	public static SteamStats StatsAndAchievements
	{
		get
		{
			if (m_instance != null)
			{ return m_instance.m_StatsAndAchievements; }
			return null;
		}
	}
	public static bool Initialized
	{
		get
		{
			return null != m_instance && m_instance.m_bInitialized;
		}
	}

	private SteamStats m_StatsAndAchievements;

	private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	private bool m_bInitialized = false;
	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	private void Awake()
	{
		m_instance = this;
		m_bInitialized = SteamAPI.Init();
		// Reuses a SteamStats already on this object or adds one.
		m_StatsAndAchievements = GetComponent<SteamStats>() ?? gameObject.AddComponent<SteamStats>();
	}

	private void Update()
	{
		if (m_bInitialized)
		{ SteamAPI.RunCallbacks(); }
	}
}
