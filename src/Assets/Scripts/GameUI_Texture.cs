/*
 * Resolves icon names in the icon atlas to entry indices once, so drawing code can look icons up
 * by IconTypes value instead of by name. InitTexture fills the static index table and stores both
 * atlases. FindIcon and every other icon lookup in this class read that table, so they only work
 * after InitTexture has run. BeginGroup and EndGroup wrap Unity's GUI groups and record the
 * current group origin, which the mouse and rectangle conversions subtract or add.
 */
using UnityEngine;

public partial class GameUI : MonoBehaviour
{
    public static TextureAtlas Icons
    {
        get { return s_iconTexture; }
    }

	/// <summary>
	/// Must be paired with EndGroup. Only one origin is recorded, so a nested group would replace
	/// the outer one.
	/// </summary>
	public static void BeginGroup(Rect gr)
	{
		s_groupRect = gr;
		GUI.BeginGroup(gr);
	}

	public static void EndGroup()
	{
		// Resets to the full-screen origin, not to any enclosing group.
		s_groupRect = new Rect(0, 0, ScreenWidth, ScreenHeight);
		GUI.EndGroup();
	}

	/// <summary>
	/// Maps the enum value to a slot in the index table, then to the atlas entry.
	/// </summary>
	public static TextureAtlasEntry FindIcon(IconTypes icon)
	{
		return s_iconTexture.Entries[s_iconIndices[(int)icon]];
	}

    /// <summary>
    /// Must be called before FindIcon, CreateButtonInfo with an IconTypes, or any status-icon
    /// drawing; Awake does this first.
    /// </summary>
    public static void InitTexture(TextureAtlas icons, TextureAtlas items)
    {
        s_iconTexture = icons;
        s_itemTexture = items;

        // 62 slots, so every IconTypes value used here must be below 62. A slot never assigned
        // stays 0 and resolves to the atlas's first entry.
        s_iconIndices = new int[62];
        // Whatever FindIndex returns for a name is stored unchanged.
        s_iconIndices[(int)IconTypes.Button] = s_iconTexture.FindIndex("button");
        s_iconIndices[(int)IconTypes.Population] = s_iconTexture.FindIndex("population");
        s_iconIndices[(int)IconTypes.Gold] = s_iconTexture.FindIndex("gold");
        s_iconIndices[(int)IconTypes.Wood] = s_iconTexture.FindIndex("wood");
        s_iconIndices[(int)IconTypes.Stone] = s_iconTexture.FindIndex("stone");
        s_iconIndices[(int)IconTypes.Crystal] = s_iconTexture.FindIndex("gems");

        s_iconIndices[(int)IconTypes.Ok] = s_iconTexture.FindIndex("ok");
        s_iconIndices[(int)IconTypes.Cancel] = s_iconTexture.FindIndex("cancel");

        s_iconIndices[(int)IconTypes.Up] = s_iconTexture.FindIndex("up");
        s_iconIndices[(int)IconTypes.Right] = s_iconTexture.FindIndex("right");
        s_iconIndices[(int)IconTypes.RightTurn] = s_iconTexture.FindIndex("right_turn");
        s_iconIndices[(int)IconTypes.Down] = s_iconTexture.FindIndex("down");
        s_iconIndices[(int)IconTypes.Left] = s_iconTexture.FindIndex("left");
        s_iconIndices[(int)IconTypes.LeftTurn] = s_iconTexture.FindIndex("left_turn");

        s_iconIndices[(int)IconTypes.Map] = s_iconTexture.FindIndex("map");
        s_iconIndices[(int)IconTypes.Hourglass] = s_iconTexture.FindIndex("wait");
        s_iconIndices[(int)IconTypes.Move] = s_iconTexture.FindIndex("move");
        s_iconIndices[(int)IconTypes.World] = s_iconTexture.FindIndex("world");
        s_iconIndices[(int)IconTypes.Settings] = s_iconTexture.FindIndex("settings");
        s_iconIndices[(int)IconTypes.Swap] = s_iconTexture.FindIndex("swap");

		s_iconIndices[(int)IconTypes.Save] = s_iconTexture.FindIndex("save");
		s_iconIndices[(int)IconTypes.Load] = s_iconTexture.FindIndex("load");

		s_iconIndices[(int)IconTypes.Bug] = s_iconTexture.FindIndex("bug");

		s_iconIndices[(int)IconTypes.Plus] = s_iconTexture.FindIndex("plus");
		s_iconIndices[(int)IconTypes.Minus] = s_iconTexture.FindIndex("minus");
		s_iconIndices[(int)IconTypes.PlusDisabled] = s_iconTexture.FindIndex("plus_disabled");
		s_iconIndices[(int)IconTypes.MinusDisabled] = s_iconTexture.FindIndex("minus_disabled");

        s_iconIndices[(int)IconTypes.Build] = s_iconTexture.FindIndex("build");
        s_iconIndices[(int)IconTypes.UpgradeBuilding] = s_iconTexture.FindIndex("upgrade");
        s_iconIndices[(int)IconTypes.Buy] = s_iconTexture.FindIndex("buy");
        s_iconIndices[(int)IconTypes.Sell] = s_iconTexture.FindIndex("sell");
        s_iconIndices[(int)IconTypes.BuySell] = s_iconTexture.FindIndex("buy_sell");
        s_iconIndices[(int)IconTypes.Promote] = s_iconTexture.FindIndex("promote");

		s_iconIndices[(int)IconTypes.ScrollUp] = s_iconTexture.FindIndex("scroll_up");
		s_iconIndices[(int)IconTypes.ScrollDown] = s_iconTexture.FindIndex("scroll_down");
		s_iconIndices[(int)IconTypes.ScrollLeft] = s_iconTexture.FindIndex("scroll_left");
		s_iconIndices[(int)IconTypes.ScrollRight] = s_iconTexture.FindIndex("scroll_right");

        s_iconIndices[(int)IconTypes.Dice] = s_iconTexture.FindIndex("dice");

        s_iconIndices[(int)IconTypes.Monster] = s_iconTexture.FindIndex("monster");
        s_iconIndices[(int)IconTypes.Building] = s_iconTexture.FindIndex("building");
        s_iconIndices[(int)IconTypes.Characters] = s_iconTexture.FindIndex("characters");
        s_iconIndices[(int)IconTypes.Keyboard] = s_iconTexture.FindIndex("keyboard");

		// The order of these icons is important, there are stupid dependencies
		s_iconIndices[40 + 0] = s_iconTexture.FindIndex("status_bless");
		s_iconIndices[40 + 6] = s_iconTexture.FindIndex("status_curse");
		s_iconIndices[40 + 1] = s_iconTexture.FindIndex("status_shield");
		s_iconIndices[40 + 3] = s_iconTexture.FindIndex("status_resist");
		s_iconIndices[40 + 4] = s_iconTexture.FindIndex("status_stun");
		s_iconIndices[40 + 5] = s_iconTexture.FindIndex("status_weak");
		s_iconIndices[40 + 7] = s_iconTexture.FindIndex("status_poison");
		s_iconIndices[40 + 2] = s_iconTexture.FindIndex("status_shell");
		s_iconIndices[40 + 10] = s_iconTexture.FindIndex("status_burn");
		s_iconIndices[40 + 8] = s_iconTexture.FindIndex("status_speed");
		s_iconIndices[40 + 9] = s_iconTexture.FindIndex("status_chill");
		// Slot 51 lies outside the 0 to 10 bit range that DrawBattleProfile walks.
		s_iconIndices[40 + 11] = s_iconTexture.FindIndex("help");

        s_iconIndices[(int)IconTypes.Attack] = s_iconTexture.FindIndex("attack");
        s_iconIndices[(int)IconTypes.Skill] = s_iconTexture.FindIndex("skill");
        s_iconIndices[(int)IconTypes.Item] = s_iconTexture.FindIndex("item");
        s_iconIndices[(int)IconTypes.Equipment] = s_iconTexture.FindIndex("equipment");

		s_iconIndices[(int)IconTypes.AutoAttack] = s_iconTexture.FindIndex("autoattack");
		s_iconIndices[(int)IconTypes.Quit] = s_iconTexture.FindIndex("quit");

		s_iconIndices[(int)IconTypes.Star] = s_iconTexture.FindIndex("star");
    }
}
