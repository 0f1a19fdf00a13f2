using UnityEngine;

// Dialog of the world map button: the terrain, the towns/dungeons/treasure and the parties/monsters drawn over each other
public class WorldMapUI : UIDialog
{
	private Texture2D m_terrain;
	private Texture2D m_objects;
	private Texture2D m_players;

	void Start()
	{
		m_terrain = WorldUI.CreateMap(Game.World, true);
		m_objects = WorldUI.CreateObjectMap(Game.World);
		m_players = WorldUI.CreatePlayerMap(Game.World);
	}

	void OnGUI()
	{
		GameUI.Setup();

		Rect r = GameUI.CenterRect(m_terrain.width, m_terrain.height);
		GUI.DrawTexture(r, m_terrain);
		GUI.DrawTexture(r, m_objects);
		GUI.DrawTexture(r, m_players);

		if (GameUI.Button(r.center.x - GameUI.ButtonWidth * 0.5f, r.yMax + GameUI.ButtonSpacing, GameUI.OkButton) || GameUI.KeyPressed(KeyCommand.Cancel))
		{
			if (OnDone != null) OnDone();
			Destroy(gameObject);
		}
	}
}
