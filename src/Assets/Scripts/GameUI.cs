/*
 * Holds the game-wide immediate-mode UI state. One surviving instance copies its inspector assets
 * into static fields in Awake, and the static members elsewhere in this partial class draw through
 * those fields. Update recomputes the integer scale and centring offset every frame; these map the
 * fixed 320x240 UI space onto the real screen. Key bindings live in a static dictionary from
 * KeyCommand to key arrays. The dictionary is filled with defaults, overlaid from keyboard.xml by
 * LoadConfig and written back by SaveConfig. Awake must run before any static drawing call,
 * because those calls read the statics it sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using UnityEngine;

public partial class GameUI : MonoBehaviour
{
	/// <summary>
	/// Root object for the keyboard config file: one entry per command, read by LoadConfig and
	/// written by SaveConfig.
	/// </summary>
	public class KeyboardConfigData
	{
		public List<KeyboardConfigEntry> keyboard;
	}

	/// <summary>
	/// One binding: a command and every key that triggers it.
	/// </summary>
	public class KeyboardConfigEntry
	{
		public KeyCommand Command;
		public KeyCode[] Keys;
	}


	/// <summary>
	/// Combined with bitwise OR. Normal is 0, so OR-ing it in leaves the other flags unchanged.
	/// </summary>
	[Flags]
	public enum ButtonOptions
	{
		Normal = 0,
		Silent = 1,
		Disabled = 2,
		/// <summary>
		/// Makes the foreground alpha swing between half and full, unless the button is disabled.
		/// </summary>
		Pulse = 4,
		/// <summary>
		/// The button takes the icon entry's own width instead of ButtonWidth.
		/// </summary>
		FitIconWidth = 8,
		FitIconHeight = 16,
		FitIcon = FitIconWidth|FitIconHeight,
		ForceBackground = 32, /// Force the background to be opaque
		AutoToolTip = 64, /// Use the button text as the tooltip if there is no tooltip provided
		Repeat = 128 /// Repeat press when held like scroll buttons
	}

    /// <summary>
    /// Tested bit by bit in DrawProfile; Both is Normal plus Empty and NormalDark is Normal plus
    /// Darkened.
    /// </summary>
    [Flags]
	public enum ProfileButtonMode
	{
		None = 0,
		/// <summary>
		/// Enables click detection on a filled portrait.
		/// </summary>
		Normal = 1,
		/// <summary>
		/// Lets an empty slot (null character) be drawn as a clickable button.
		/// </summary>
		Empty = 2,
        Darkened = 4,
		NoText = 8,
		/// <summary>
		/// Gives the portrait foreground the inactive background tint.
		/// </summary>
		DarkenedFG = 16,
		Both = 3,
		NormalDark = 5
	}

	[Flags]
	public enum Justify
	{
		None = 0,
		Right = 1,
		Bottom = 2,
		Both = Right | Bottom
	}

	public enum DialogResult
	{
		Ok,
		Cancel,
	}

	/// <summary>
	/// The virtual UI resolution; every drawing call works in these units before Update's scale
	/// matrix is applied.
	/// </summary>
	public const float ScreenWidth = 320;
	public const float ScreenHeight = 240;

	private const float s_profileImageWidth = 40;
	private const float s_profileImageHeight = 40;

    /// <summary>
    /// Origin of the current GUI group, set by BeginGroup and reset by EndGroup. MousePosition
    /// subtracts it and ToGame adds it.
    /// </summary>
    private static Rect s_groupRect = new Rect(0, 0, ScreenWidth, ScreenHeight);

	/// <summary>
	/// Whole-number pixel multiplier from UI units to screen pixels, kept integral so pixel art
	/// stays sharp.
	/// </summary>
	static float s_uiScale = 1;
    /// <summary>
    /// Screen-pixel margin that centres the scaled UI area; RealScreenToGame subtracts it.
    /// </summary>
    static Vector3 s_uiOffset = Vector3.zero;
    static Matrix4x4 s_uiTransform = Matrix4x4.identity;

    public TextureAtlas IconTextures;
    public TextureAtlas ItemTextures;
    public TextureAtlas PortraitAtlasTexture;
    public AudioClip ButtonClick;
	public GUISkin UISkin;
	public GUISkin UISkinSmall;
	public Texture WhiteTexture;
    public Texture ProfileOverlay;

	public Transform DamageText;
	public Transform DamageTextSmall;

	public Color PortraitActiveTintFG;
	public Color PortraitInactiveTintFG;
	public Color PortraitDeadTintFG;
	public Color PortraitActiveTintBG;
	public Color PortraitInactiveTintBG;
	public Color PortraitDeadTintBG;


	public Color ButtonActiveTintFG;
	public Color ButtonTintFG;
	public Color ButtonDisabledTintFG;
	public Color ButtonActiveTintBG;
	public Color ButtonTintBG;
	public Color ButtonDisabledTintBG;


	/// <summary>
	/// The single live GameUI. Static helpers read inspector values such as tints and prefabs
	/// through it.
	/// </summary>
	public static GameUI Instance;

	static Texture s_WhiteTexture;
    static TextureAtlas s_itemTexture;

	static Dictionary<KeyCommand, KeyCode[]> s_keyCommands;

    static TextureAtlas s_iconTexture;
    static int[] s_iconIndices;

	public Vector2 BattleProfileOffset;

	static GUISkin s_uiSkin;

	public Vector2[] StatusEffectOffset;

	/// <summary>
	/// Caption for the next empty portrait slot. DrawProfile clears it after each use, so a caller
	/// sets it right before the one call it should affect.
	/// </summary>
	public static string EmptyHeroText = string.Empty;

	/// <summary>
	/// Scroll amount gathered over frames by GetMouseWheel, paid out one whole step at a time.
	/// </summary>
	public static float s_mouseWheel;
	public static float s_lastMouseWheelTime = float.NegativeInfinity;
	/// <summary>
	/// The rectangle that last received wheel input. A query with a different rectangle resets the
	/// gathered amount.
	/// </summary>
	public static Rect s_lastMouseWheelRect = new Rect(0, 0, 0, 0);

    /// <summary>
    /// Press count that drives the shortening repeat delay in Button.
    /// </summary>
    private static int s_repeatButtonCount = 0;
    private static float s_lastButtonTime = 0f;

	/// <summary>
	/// Matches each tag from '&lt;' to the nearest '&gt;' (for example "&lt;color=#ff3228FF&gt;"),
	/// so Label can draw its shadow without rich-text colouring.
	/// </summary>
	static Regex s_removeRichText;

	public Vector2 WorldGoldLocation;
	public Vector2 WorldCrystalLocation;

	/// <summary>
	/// Shared buttons built lazily on first access. Their tooltips carry the key names bound at
	/// that moment.
	/// </summary>
	static ButtonInfo s_scrollUpButton;
	static ButtonInfo s_scrollDownButton;
	static ButtonInfo s_okButton;
	static ButtonInfo s_cancelButton;

	public UIDialog Dialog;

	/// <summary>
	/// Indexed by the integer value of DamageTypes, so it needs an entry for every value from 0 up.
	/// </summary>
	public static Color32[] DamageTypeColor = new Color32[]
	{
		new Color32(255, 255, 255, 255),
		new Color32(255, 50, 40, 255),
		new Color32(119, 151, 255, 255),
		new Color32(142, 255, 241, 255),
		new Color32(175, 130, 58, 255),
		new Color32(255, 255, 70, 255),
		new Color32(117, 46, 204, 255)
	};

	void Awake()
	{
		// Only the first instance initialises the statics; any later instance destroys its own
		// GameObject.
		if (Instance == null)
		{
			// Icon indices are filled first because the lazily built buttons and the icon draws
			// depend on them.
			InitTexture(IconTextures, ItemTextures);
			s_WhiteTexture = WhiteTexture;
			s_uiSkin = UISkin;
            Instance = this;

			// The regex we use to remove rich text from the UI
			s_removeRichText = new Regex(@"<.*?>");

			// Initial scale, recomputed by Update. With a 1280x720 window: min(4, 3) = 3. A window
			// narrower than 320 or shorter than 240 gives 0.
			s_uiScale = Mathf.Floor(Mathf.Min(Screen.width / ScreenWidth, Screen.height / ScreenHeight));

			Debug.Log("UI SCALE " + s_uiScale);

			// Point filtering keeps the floating damage-number fonts crisp when magnified.
			DamageText.GetComponent<TextMesh>().font.material.mainTexture.filterMode = FilterMode.Point;
			DamageTextSmall.GetComponent<TextMesh>().font.material.mainTexture.filterMode = FilterMode.Point;

			// Defaults are set before LoadConfig so that commands missing from the file still have
			// keys.
			s_keyCommands = GetKeyCommandDefaults();
			LoadConfig();
		}
		else
		{
			DestroyObject(gameObject);
		}
	}

	public void Update()
	{
		// Integer division truncates, so the UI only ever grows by whole multiples of 320x240.
		int scaleX = Screen.width / (int)ScreenWidth;
		int scaleY = Screen.height / (int)ScreenHeight;
		int scale = Mathf.Min(scaleX, scaleY);

		float usedWidth = ScreenWidth * scale / Screen.width;
		float usedHeight = ScreenHeight * scale / Screen.height;

		// Centres the used area. For 1280x720 with scale 3: usedWidth 0.75, offsetX = floor(0.25 *
		// 0.5 * 1280) = 160, offsetY = 0.
		float offsetX = Mathf.Floor((1f - usedWidth) * 0.5f * Screen.width);
		float offsetY = Mathf.Floor((1f - usedHeight) * 0.5f * Screen.height);

		s_uiScale = scale;
		s_uiOffset = new Vector3(offsetX, offsetY, 0);
		// Setup assigns this matrix to GUI.matrix, so drawing in 320x240 units lands scaled and
		// centred.
		s_uiTransform = Matrix4x4.TRS(s_uiOffset, Quaternion.identity, new Vector3(s_uiScale, s_uiScale, 1));
	}


	public static Texture White
	{
		get { return s_WhiteTexture; }
	}

	public static TextureAtlas PortraitAtlas
	{
		get { return Instance.PortraitAtlasTexture; }
	}

	public static TextureAtlas ItemIcons
	{
		get { return s_itemTexture; }
	}

	public static Dictionary<KeyCommand, KeyCode[]> KeyCommands
	{
		get { return s_keyCommands; }
		set { s_keyCommands = value; }
	}

	/// <summary>
	/// A command with no entry gets a new empty array. Otherwise the stored array itself is
	/// returned, so changing it changes the binding.
	/// </summary>
	public static KeyCode[] GetKeys(KeyCommand kc)
	{
		KeyCode[] keys = null;
		if (s_keyCommands.TryGetValue(kc, out keys))
		{
			return keys;
		}
		else
		{
			return new KeyCode[0];
		}
	}

	public static void LoadConfig()
	{
        string file = "keyboard.xml";
        // Starts from defaults, so each file entry overrides only its own command.
        s_keyCommands = GetKeyCommandDefaults();
        try
        {
            if (File.Exists(file))
            {
                using (var sr = new StreamReader(file))
                {
                    string contents = sr.ReadToEnd();

                    KeyboardConfigData o = XMLSerializer.DeserializeObject<KeyboardConfigData>(contents);
                    foreach (KeyboardConfigEntry e in o.keyboard)
                    {
                        // An entry replaces that command's keys; a command named twice keeps the
                        // last one.
                        s_keyCommands[e.Command] = e.Keys;
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure while reading or parsing discards partial results and falls back to the
            // full default set.
            s_keyCommands = GetKeyCommandDefaults();
        }
	}

	/// <summary>
	/// Writes every current binding to keyboard.xml in the working directory, replacing the file.
	/// Errors while opening or writing are not caught here.
	/// </summary>
	public static void SaveConfig()
	{
		string file = "keyboard.xml";

        using (var ms = new MemoryStream())
        {
            KeyboardConfigData o = new KeyboardConfigData();
            o.keyboard = new List<KeyboardConfigEntry>();
            foreach (KeyCommand kc in s_keyCommands.Keys)
            {
                KeyboardConfigEntry entry = new KeyboardConfigEntry();
                entry.Command = kc;
                entry.Keys = s_keyCommands[kc];
                o.keyboard.Add(entry);
            }
            // Serialised into memory first; the bytes are then decoded as UTF-8 text and written
            // out through a StreamWriter.
            XMLSerializer.SerializeObject(ms, o);

            StreamWriter sw = new StreamWriter(file);
            try
            {
                byte[] bytes = ms.ToArray();
                string str = System.Text.Encoding.UTF8.GetString(bytes);
                sw.Write(str);
                sw.Flush();
                sw.Close();
            }
            finally
            {
                if (sw != null)
                    ((IDisposable)sw).Dispose();
            }
        }
	}


	/// <summary>
	/// Several keys are shared between commands, such as Escape for Cancel and Settings, or A for
	/// MoveLeft and Attack. Which command reacts depends on which check runs first in a given
	/// screen.
	/// </summary>
	public static Dictionary<KeyCommand, KeyCode[]> GetKeyCommandDefaults()
	{
		Dictionary<KeyCommand, KeyCode[]> keys = new Dictionary<KeyCommand, KeyCode[]>();

		keys[KeyCommand.None] = new KeyCode[] { };
		keys[KeyCommand.Ok] = new KeyCode[] { KeyCode.Return };
		keys[KeyCommand.Cancel] = new KeyCode[] { KeyCode.Escape };

		keys[KeyCommand.ScrollUp] = new KeyCode[] { KeyCode.PageUp };
		keys[KeyCommand.ScrollDown] = new KeyCode[] { KeyCode.PageDown };

		keys[KeyCommand.ShowHelp] = new KeyCode[] { KeyCode.F1, KeyCode.H };
		keys[KeyCommand.QuestLog] = new KeyCode[] { KeyCode.Q };
        keys[KeyCommand.MovePlayers] = new KeyCode[] { KeyCode.Space };
        keys[KeyCommand.Settings] = new KeyCode[] { KeyCode.Escape };
		keys[KeyCommand.EndTurn] = new KeyCode[] { KeyCode.Return };
		keys[KeyCommand.MoveForward] = new KeyCode[] { KeyCode.W, KeyCode.UpArrow };
		keys[KeyCommand.MoveBackward] = new KeyCode[] { KeyCode.S, KeyCode.DownArrow };
		keys[KeyCommand.MoveLeft] = new KeyCode[] { KeyCode.A };
		keys[KeyCommand.MoveRight] = new KeyCode[] { KeyCode.D };
		keys[KeyCommand.TurnLeft] = new KeyCode[] { KeyCode.Q, KeyCode.LeftArrow };
		keys[KeyCommand.TurnRight] = new KeyCode[] { KeyCode.E, KeyCode.RightArrow };

		keys[KeyCommand.Wait] = new KeyCode[] { KeyCode.Space };
		keys[KeyCommand.ShowMap] = new KeyCode[] { KeyCode.M }; 
		keys[KeyCommand.NextParty] = new KeyCode[] { KeyCode.N };

		keys[KeyCommand.Attack] = new KeyCode[] { KeyCode.A }; 
		keys[KeyCommand.UseSkill] = new KeyCode[] { KeyCode.S };
		keys[KeyCommand.UseItem] = new KeyCode[] { KeyCode.D };
		keys[KeyCommand.Inventory] = new KeyCode[] { KeyCode.I };

		keys[KeyCommand.AutoAttack] = new KeyCode[] { KeyCode.Z };

		keys[KeyCommand.Save] = new KeyCode[] { KeyCode.F5 };
		keys[KeyCommand.Load] = new KeyCode[] { KeyCode.F9 };

		keys[KeyCommand.ScrollMapUp] = new KeyCode[] { KeyCode.W, KeyCode.UpArrow };
		keys[KeyCommand.ScrollMapDown] = new KeyCode[] { KeyCode.S, KeyCode.DownArrow };
		keys[KeyCommand.ScrollMapLeft] = new KeyCode[] { KeyCode.A, KeyCode.LeftArrow };
		keys[KeyCommand.ScrollMapRight] = new KeyCode[] { KeyCode.D, KeyCode.RightArrow };


		return keys;
	}
}
