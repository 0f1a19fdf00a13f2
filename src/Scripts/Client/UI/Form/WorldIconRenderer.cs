/*
 * Draws the world map overlay each GUI pass: a highlight on the tile under the mouse, the selected
 * party's planned path, every party icon, and markers for open notifications. Start must first
 * cache the path and alert tile indices from the HexTileRenderer on the same object. The selected
 * party is skipped in the main loop and drawn last, so it sits on top of any party sharing its
 * tile.
 */
using System;
using UnityEngine;

public class WorldIconRenderer : MonoBehaviour
{
    private HexTileRenderer m_renderer;
	private int m_playerPathIcon;
    private int m_eventIcon;

    public int DrawOrder = 3;
    public float BlinkRate = 2.0f;

    void Start()
    {
        m_renderer = GetComponent<HexTileRenderer>();
        m_playerPathIcon = m_renderer.TileSet.FindIndex("path");
        m_eventIcon = m_renderer.TileSet.FindIndex("alert");
    }

    void DrawPartyIcon(WorldParty party)
    {
        TextureAtlasEntry pic = party.Icon;
        // A party standing on a water tile is shown with its boat icon instead.
        if (Game.World.Terrain[party.Position] == (byte)TerrainType.Water)
            pic = party.BoatIcon;

        Vector2 pos = m_renderer.TileCenterToScreen(party.Position);

        if (WorldUI.Instance.SelectedParty == party)
        {
            float red = 1;
            float green = 1;
            float blue = 1;
            // The selected party blinks. Alpha is 1 while the sine is non-negative, so with
            // BlinkRate 2 it shows for 0.25 s and then hides for 0.25 s.
            GUI.color = new Color(red, green, blue, Mathf.Sin(Mathf.PI * 2 * Time.time * BlinkRate) >= 0.0f ? 1f : 0f);
        }
        else
            GUI.color = new Color(0.8f, 0.8f, 0.8f, 1f);

        Rect uv = pic.UvRect;
        // The icon is centred horizontally and raised by three quarters of its scaled height, so
        // its lower quarter overlaps the tile centre. For example, at height 16 and magnification
        // 2, it spans pos.y − 24 to pos.y + 8.
        Rect r = new Rect(pos.x - pic.Rect.width * m_renderer.Magnification / 2, pos.y - (3.0f * pic.Rect.height * m_renderer.Magnification / 4), pic.Rect.width * m_renderer.Magnification, pic.Rect.height * m_renderer.Magnification);
        GUI.DrawTextureWithTexCoords(r, m_renderer.TileSet.Texture, uv);
        GUI.color = Color.white;
    }

    void OnGUI()
    {
        // In Unity, lower GUI.depth values draw on top of other OnGUI scripts.
        GUI.depth = DrawOrder;
        GameUI.Setup();
        GameUI.BeginGroup(new Rect(0, 0, 320, 240));

        //Highlight tile
        Vector2 p = m_renderer.ScreenToTile(GameUI.MousePosition);
        m_renderer.DrawTile((int)p.x, (int)p.y, 1);

		//Draw player movement path
        WorldParty CurrentParty = WorldUI.Instance.SelectedParty;
        if (CurrentParty != null && CurrentParty.Path != null)
		{
			int movesRemaining = CurrentParty.MovementPoints;
            bool isCurrentChar = (CurrentParty == WorldUI.Instance.SelectedParty);
            // A running budget starts at the party's movement points and loses each step's cost.
            // Tiles the budget still covers are drawn green, and later ones gray.
            for (var i = 1; i < CurrentParty.Path.Path.Count; i++)
            {
                Point point = CurrentParty.Path.Path[i];

                // get movement cost for next tile in path
                int cost = Game.World.GetMovementCost(CurrentParty.Position, point);

                // render next tile in path, highlights if "renderable", grayed out if not
                if (movesRemaining >= cost)
                    GUI.color = Color.green;
                else
                    GUI.color = Color.gray;
                if (!isCurrentChar)
                    GUI.color *= 0.75f;

                movesRemaining -= cost;
                m_renderer.DrawTile(point.X, point.Y, m_playerPathIcon);
            }
		}
		// This resets the tint so the path colour does not carry over into the party icons.
		GUI.color = Color.white;

        //Draw party icons
        foreach (var party in Game.World.Parties)
        {
            if (WorldUI.Instance.SelectedParty != party)
                DrawPartyIcon(party);
        }
        //Always show icon for selected party
        if(WorldUI.Instance.SelectedParty != null)
            DrawPartyIcon(WorldUI.Instance.SelectedParty);


        //Draw event icons
        foreach (WorldNotification ev in Game.World.Events)
        {
            // Resolved notifications and alert-type notifications get no marker.
            if (ev.State == WorldNotificationState.Resolved)
                continue;

            if (ev.Type == WorldNotificationType.Alert)
                continue;

            Vector2 pos = m_renderer.TileCenterToScreen(ev.Position.X, ev.Position.Y);

            TextureAtlasEntry pic = m_renderer.TileSet.Entries[m_eventIcon];

            float speed = 0;
            switch (ev.State)
            {
                case WorldNotificationState.InProgress:
                    GUI.color = Color.yellow;
                    speed = 6;
                    break;
                case WorldNotificationState.Handled:
                    GUI.color = Color.gray;
                    speed = 0;
                    break;
                default:
                    speed = 4;
                    GUI.color = Color.red;
                    break;
            }

            Rect uv = pic.UvRect;
            // The marker sits above the tile centre and bobs upward by 0 to 3 scaled steps:
            // (int)(time × speed) mod 4. At speed 4 it moves one step every 0.25 s, and at speed 0
            // it stays still.
            Rect r = new Rect(pos.x - pic.Rect.width * m_renderer.Magnification / 2, pos.y - (pic.Rect.height + (((int)(Time.time * speed)) % 4)) * m_renderer.Magnification, pic.Rect.width * m_renderer.Magnification, pic.Rect.height * m_renderer.Magnification);
            GUI.DrawTextureWithTexCoords(r, m_renderer.TileSet.Texture, uv);
            GUI.color = Color.white;
        }

        GameUI.EndGroup();
    }
}
