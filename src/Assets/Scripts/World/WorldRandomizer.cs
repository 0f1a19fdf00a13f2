/*
 * Editor tool that generates worlds from the context menu, either one at a time or in a timed
 * batch. Generate starts a new game, builds the world from WorldSettings, switches to world mode,
 * renders a map texture, centres the view on the first town and turns on view-all for the renderer
 * named "World Renderer". GenerateRandom first picks a random Id. The batch coroutine repeats this
 * Count times with Delay seconds between worlds, keeps the highest town placement count seen and
 * logs it at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class WorldRandomizer : MonoBehaviour
{
	public bool ShowMap;
	public GameWorldSettings WorldSettings;

	public int Count;

	public TextureAtlas WorldTextures;

	public Texture2D WorldMap;

	private int m_world;

	public float Delay = 0.5f;
	private int m_maxCount;

	[ContextMenu ("Generate Batch")]
	private void GenerateBatch()
	{
		m_maxCount = 0;
		WorldGenerator.TownPlacementCount = 0;
		// The coroutine is started by name, so renaming GenerateNext breaks the batch.
		StartCoroutine("GenerateNext");
	}

	private IEnumerator GenerateNext()
	{
		for (int i = 0; i < Count; i++)
		{
			m_world = i;
			GenerateRandom();
			yield return new WaitForSeconds(Delay);
		}

		Debug.LogError("TOWN COUNT = " + m_maxCount + " - " + WorldGenerator.MaxTownWorldId);
	}

	[ContextMenu ("Generate Random")]
	private void GenerateRandom()
	{
		WorldSettings.Id = UnityEngine.Random.Range(0, Int32.MaxValue);
		Generate();
	}

	[ContextMenu ("Generate")]
	private void Generate()
	{
		Game.NewGame();
		Game.World.Generate(WorldSettings, WorldTextures);
		Game.SetMode(GameMode.World);
		m_maxCount = Mathf.Max(WorldGenerator.TownPlacementCount, m_maxCount);
		WorldMap = WorldUI.CreateMap(Game.World, false);

		WorldUI.Instance.SetView(Game.World.Towns[0].Position);
		HexTileRenderer renderer = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
		renderer.DebugViewAll = true;
	}

	private void OnGUI()
	{
		if (ShowMap && null != WorldMap)
		{
			Rect center = GameUI.CenterRect(WorldMap.width, WorldMap.height, Screen.width, Screen.height);
			GUI.DrawTexture(center, WorldMap);
			// Shows a 1-based progress count, for example "3 / 10".
			GUI.Label(new Rect(center.xMax + 4, center.y + center.height / 2, 100, 20), string.Format("{0} / {1}", m_world + 1, Count));
		}
	}
}
