/*
 * Help tab that pages through every building type except those whose name contains "Empty",
 * showing the first animation frame of its world tile, its name and its description. Start builds
 * the list and loads the first picture; prev and next buttons wrap around the list and reload the
 * picture through BuildingChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingHelpTab : HelpTab
{
    public Rect BuildingArea;
	public Rect BuildingInfoRect;

	private BuildingType CurrentBuilding {
		get {
			return m_buildingTypes[m_currentBuilding];
		}
	}

    public AnimatedTextureAtlas WorldTiles;

	public ButtonInfo PrevButton;
	public ButtonInfo NextButton;

    private TextureAtlasEntry m_buildingEntry;

	List<BuildingType> m_buildingTypes;

	int m_currentBuilding = 0;

    void Start()
    {
		// BuildingChanged runs at once, so the filtered list must not be empty or indexing fails.
		m_buildingTypes = new List<BuildingType>(BuildingType.GetTypes());
		m_buildingTypes.RemoveAll(t => t.Name.Contains("Empty"));
		BuildingChanged();
    }

	void BuildingChanged()
	{
		Debug.Log("Building Changed " + m_currentBuilding);
		Debug.Log("Building Type " + m_buildingTypes[m_currentBuilding]); 
		// Only the first frame of the building's world animation is shown, as a still picture.
		m_buildingEntry = WorldTiles.Entries[WorldTiles.FindAnimation(CurrentBuilding.WorldIconName).Frames[0]];		
	}

    protected override void OnGUI()
    {
        base.OnGUI();

        // The picture is centred horizontally and sits on the bottom edge of BuildingArea, with
        // the name 4 pixels below it.
        GUI.DrawTextureWithTexCoords(new Rect(BuildingArea.x + (BuildingArea.width - m_buildingEntry.Rect.width) * 0.5f,
                                            BuildingArea.yMax - m_buildingEntry.Rect.height,
                                            m_buildingEntry.Rect.width,
                                            m_buildingEntry.Rect.height), (Texture)WorldTiles.Texture, m_buildingEntry.UvRect);

		GameUI.Label(BuildingArea.x + BuildingArea.width*0.5f, BuildingArea.yMax + 4, CurrentBuilding.Name, TextAlignment.Center);

		if (GameUI.Button(BuildingArea.x - GameUI.ButtonWidth - GameUI.ButtonSpacing, BuildingArea.y + BuildingArea.height*0.5f - GameUI.ButtonHeight*0.5f, PrevButton)) {
			// Adding Count before the modulo keeps the index positive. Example: with 5 types,
			// going back from 0 gives (0-1+5)%5 = 4.
			m_currentBuilding = (m_currentBuilding - 1 + m_buildingTypes.Count)%m_buildingTypes.Count;
			BuildingChanged();
			return;
		}

		if (GameUI.Button(BuildingArea.xMax + GameUI.ButtonSpacing, BuildingArea.y + BuildingArea.height*0.5f - GameUI.ButtonHeight*0.5f, NextButton)) {
			m_currentBuilding = (m_currentBuilding + 1)%m_buildingTypes.Count;
			BuildingChanged();
			return;
		}        

		GUI.TextArea(BuildingInfoRect, CurrentBuilding.Description);
    }
}
