/*
 * A persistent singleton that holds global settings, audio and game start-up. Awake keeps the
 * first instance across scene loads and loads the per-wizard stats file. It also restores volume,
 * speed and brightness preferences, then starts the playlist coroutine. Music crossfades between
 * two AudioSources: ChangeSong starts the idle source at zero volume, and FadeMusic ramps it up
 * while lowering the current one. PlayList picks a new song when a track ends. StartGame either
 * loads a saved slot or generates a new world.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Text;

public class FlowController : MonoBehaviour {
	public static FlowController Instance { get; private set; }

	public AnimatedTextureAtlas WorldTextures;
	public Camera MainMenuCamera;
	public Camera AdventureCamera;
	public Camera TownCamera;
	public Camera WorldCamera;
	public GameWorldSettings WorldSettings;
	public bool LoadGame;
	public bool AutoSave;

	public static float Brightness;
	/// <summary>
	/// Tracks the last seen full-screen state so Update can detect toggles.
	/// </summary>
	private bool m_fullScreen;
	private Point m_resolution;

	public UniverseData Universe;
	public class UniverseData {
		/// <summary>
		/// One StatsDB per wizard type, filled by Create or by deserialization.
		/// </summary>
		public List<StatsDB> WizardStats = new List<StatsDB>();

		public UniverseData() {
		}

		public void Create() {
			WizardStats = new List<StatsDB>();
			for (int i = 0; i < WizardType.GetWizards().Length; i++) {
				WizardStats.Add(new StatsDB());
			}
		}
	}

	void Awake() {
		// A second instance from a reloaded scene destroys itself, so the first keeps its state.
		if (null != Instance) {
			Destroy(gameObject);
			return;
		}

		Instance = this;
		LoadUniverseData();
		m_audioSources = new AudioSource[2];
		m_audioSources[0] = gameObject.AddComponent<AudioSource>();
		m_audioSources[1] = gameObject.AddComponent<AudioSource>();
		m_currentSource = -1;

		WorldSettings = new GameWorldSettings() { 
			Id = MyRandom.Range(0, int.MaxValue),
			WorldSize = GameWorldSize.Large
		};

		DontDestroyOnLoad(gameObject);

		SoundVolume = 1.0f;
		MusicVolume = 1.0f;
		if (PlayerPrefs.HasKey("MusicVolume")) {
			MusicVolume = PlayerPrefs.GetFloat("MusicVolume");
		}
		if (PlayerPrefs.HasKey("SoundVolume")) {
			SoundVolume = PlayerPrefs.GetFloat("SoundVolume");
		}
		// The listener stays at full volume; music and sound volumes are applied separately.
		AudioListener.volume = 1.0f;
		float pv = 1;
		// A stored "Volume" value is multiplied into both volumes once and then deleted. For
		// example, music 0.8 with Volume 0.5 gives 0.4, saved back as MusicVolume.
		if (PlayerPrefs.HasKey("Volume")) {
			pv = PlayerPrefs.GetFloat("Volume");
			PlayerPrefs.DeleteKey("Volume");
		}
		MusicVolume *= pv;
		PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
		SoundVolume *= pv;
		PlayerPrefs.SetFloat("SoundVolume", SoundVolume);
		if (PlayerPrefs.HasKey("MovementSpeed")) {
			MovementSpeed = PlayerPrefs.GetFloat("MovementSpeed");
		}
		if (PlayerPrefs.HasKey("Brightness")) {
			Brightness = PlayerPrefs.GetFloat("Brightness");
		}
		StartCoroutine("PlayList");
		this.m_fullScreen = Screen.fullScreen;
	}

	void Start() {
		var vers = GameObject.Find("Text Version");
		if (null != vers) {
			vers.GetComponent<TextMesh>().text = "Version " + GetComponent<GoogleAnalytics>().AppVersion;
		}
		GoogleAnalytics.LogEvent("launch", Application.platform.ToString());
		WorldObjectType.BindToTileset(WorldTextures);
	}

	private static float m_musicVolume = 1.0f;
	public static float SoundVolume = 1.0f;
	public static float MusicVolume {
		get {
			return m_musicVolume;
		}
		set {
			m_musicVolume = value;
			// The new volume is applied at once to the playing source; -1 means no music has
			// started.
			if (null != Instance && Instance.m_currentSource != -1) {
				Instance.m_audioSources[Instance.m_currentSource].volume = m_musicVolume;
			}
		}
	}
	public static float MovementSpeed = 1.0f;

	void Update() {
		// Records the desktop resolution while windowed, so it can be restored on entering full
		// screen.
		if (!Screen.fullScreen) {
			this.m_resolution = new Point(Screen.currentResolution.width, Screen.currentResolution.height);
		}
		if (Screen.fullScreen != this.m_fullScreen) {
			// The old flag being false means the game just switched into full screen.
			if (!this.m_fullScreen) {
				Screen.SetResolution(m_resolution.X, m_resolution.Y, Screen.fullScreen);
			}
			this.m_fullScreen = !this.m_fullScreen;
		}
		// Play time only accumulates outside the main menu.
		if (Game.CurrentMode != GameMode.MainMenu) {
			Game.TimeElapsed(Time.deltaTime);
		}
	}

	public static List<StatsDB> WizardStats {
		get {
			// Throws if read before any FlowController has run Awake, because Instance is still
			// null.
			return Instance.Universe.WizardStats;
		}
	}

	public void SaveUniverseData() {
		// A relative path, so the file sits in the process working directory.
		const string filename = "hoblcfg";
		try {
			using (var ms = new System.IO.MemoryStream()) {
				XMLSerializer.SerializeObject(ms, Universe);
				using (var b = new System.IO.StreamWriter(filename)) {
					var bytes = ms.ToArray();
					var data = Encoding.UTF8.GetString(bytes);
					b.Write(data);
					b.Flush();
					b.Close();
				}
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	public void LoadUniverseData() {
		const string filename = "hoblcfg";
		try {
			if (!File.Exists(filename)) {
				Universe = new UniverseData();
				Universe.Create();
				return;
			}
			using (var b = new System.IO.StreamReader(filename)) {
				var data = b.ReadToEnd();
				Universe = XMLSerializer.DeserializeObject<UniverseData>(data);
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
		// A deserialization failure or null result falls back to fresh stats, one StatsDB per
		// wizard.
		if (null == Universe) {
			Universe = new UniverseData();
			Universe.Create();
		}
	}

	private AudioSource[] m_audioSources;
	private int m_currentSource = -1;
	private int m_nextSource = -1;
	private bool m_fading;

	private List<AudioClip> m_songs;
	private int m_lastSong = -1;
	private void ChooseNextSong() {
		int song = 0;
		do {
			// Picks an index from the current millisecond, for example 437 ms with 5 songs gives
			// 43 % 5 = 3. With more than one song it retries until the pick differs from the last
			// one, and it needs at least one song.
			song = (DateTime.Now.Millisecond / 10) % m_songs.Count;
		} while (m_songs.Count > 1 && m_lastSong == song);
		Debug.Log("Changing Song: " + m_lastSong + " to " + song);
		m_lastSong = song;
		ChangeSong(m_songs[song]);
	}

	public void PlayMusic(AudioClip music) {
		this.m_songs = new List<AudioClip>();
		m_songs.Add(music);
		m_lastSong = -1;
		ChooseNextSong();
	}
	public void PlayMusic(AudioClip[] music) {
		this.m_songs = new List<AudioClip>(music);
		m_lastSong = -1;
		ChooseNextSong();
	}

	private void ChangeSong(AudioClip music) {
		Debug.Log("Play Clip " + music);
		Debug.Log("CUR " + m_currentSource + " NXT " + m_nextSource);
		// If a fade is already pending, its target source is reused, so the new clip replaces the
		// incoming one rather than the current one.
		if (m_nextSource == -1) {
			if (m_currentSource != -1) {
				m_nextSource = (m_currentSource + 1) % 2;
			} else {
				m_nextSource = 0;
			}
		}
		Debug.Log("CUR " + m_currentSource + " NXT " + m_nextSource);
		m_audioSources[m_nextSource].clip = music;
		// Not looping, so PlayList can detect the end and choose another song.
		m_audioSources[m_nextSource].loop = false;
		m_audioSources[m_nextSource].volume = 0;
		m_audioSources[m_nextSource].Play();
		StartCoroutine("FadeMusic", 5.0f);
	}

	public bool IsMusicPlaying() {
		if (m_currentSource == -1) return false;
		return m_audioSources[m_currentSource].isPlaying;
	}

	public AudioClip CurrentSong() {
		if (m_currentSource == -1) return null;
		return m_audioSources[m_currentSource].clip;
	}

	IEnumerator PlayList() {
		// Waits 15 seconds at start-up, then checks once per second, skipping checks while a
		// crossfade runs.
		yield return new WaitForSeconds(15);
		while (true) {
			yield return new WaitForSeconds(1);
			if (!this.m_fading && m_currentSource != -1 && !m_audioSources[m_currentSource].isPlaying) {
				Debug.Log("SONG " + m_currentSource + " DONE");
				ChooseNextSong();
			}
		}
	}

	IEnumerator FadeMusic(float fadeRate) {
		Debug.Log("FADING MUSIC");
		float timer = 0.0f;
		m_fading = true;
		while (timer < 1.0f) {
			// Each step adds fadeRate times the frame delta, and steps run 0.1 s apart. At 60 fps
			// and rate 5 that is about 0.083 per step, roughly 12 steps.
			timer = Mathf.Clamp01(timer + Time.deltaTime * fadeRate);
			if (m_currentSource != -1) {
				m_audioSources[m_currentSource].volume = (1 - timer) * MusicVolume;
			}
			m_audioSources[m_nextSource].volume = timer * MusicVolume;
			yield return new WaitForSeconds(.1f);
		}
		// The incoming source becomes current, and -1 lets the next ChangeSong pick the other
		// source.
		m_currentSource = m_nextSource;
		m_nextSource = -1;
		m_fading = false;
		Debug.Log("FADING DONE");
		StopCoroutine("FadeMusic");
	}

	[ContextMenu("Erase Save Games")]
	public void EraseSaveGames() {
		// Only the save pointers in PlayerPrefs are cleared; no save files are touched here.
		PlayerPrefs.DeleteKey("LastSave");
		PlayerPrefs.DeleteKey("LastSaveSlot");
	}

	[ContextMenu("Default Settings")]
	public void DefaultSettings() {
		MovementSpeed = 1.0f;
		PlayerPrefs.SetFloat("MovementSpeed", MovementSpeed);
	}

	public int SaveSlot = -1;

	public void StartGame() {
		if (LoadGame) {
			if (AutoSave) {
				SaveLoadXml.LoadAutoSaveGame(SaveSlot);
			} else {
				SaveLoadXml.LoadGame(SaveSlot);
			}
		} else {
			Game.NewGame();
			Game.World.Generate(WorldSettings, WorldTextures);
			Game.SetMode(GameMode.World);
		}
		// After either branch Game.World must exist, because its generation Id is logged.
		GoogleAnalytics.LogEvent("game", LoadGame ? "load" : "new", Game.World.GenerationSettings.Id.ToString());
	}

	/// <summary>
	/// Lets code that is not a MonoBehaviour run coroutines on the singleton; Instance must already
	/// be set.
	/// </summary>
	public static Coroutine RunCoroutine(IEnumerator firstIterationResult) {
		return Instance.StartCoroutine(firstIterationResult);
	}
}
