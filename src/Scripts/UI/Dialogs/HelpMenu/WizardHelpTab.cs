/*
 * Help tab for the current wizard's kingdom. Start points the tab button at the wizard's icon in
 * the world atlas and keeps only towns on visible tiles. OnGUI lists those towns with a text
 * column and building icon columns. Only the Kingdom view draws anything in OnGUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WizardHelpTab : HelpTab
{
	private enum WizardTab
	{
		Kingdom,
		Wizard,
		Count
	}

	public Rect InfoArea;

	public HeaderColumn[] TownColumns;

	List<Town> m_discoveredTowns;
	private int m_selectedTown = -1;
	private int m_firstTown = 0;

	private WizardTab m_tab = WizardTab.Kingdom;

	private void Start()
	{
		TabButton.IconType = IconTypes.None;
		TabButton.Atlas = FlowController.Instance.WorldTextures;
		TabButton.AtlasEntry = TabButton.Atlas.FindIndex(Game.CurrentWizard.Icon);

		m_discoveredTowns = Game.World.Towns
			.Where((t) => Game.World.IsTileVisible(t.Position))
			.ToList();
	}

	protected override void OnGUI()
	{
		base.OnGUI();

		if (m_tab == WizardTab.Kingdom)
		{
			GameUIEx.DrawListIcons = FlowController.Instance.WorldTextures;
			GameUIEx.DrawListSelectedColor = Color.white;
			GameUIEx.DrawListHoverColor = Color.white;
			GameUIEx.DrawList(
				GameUIEx.ListOptions.Default,
				TabRegion,
				TownColumns,
				delegate(HeaderColumn column, Town town)
				{
					if (column.Name == "Town")
					{
						var rv = town.Name;
						// Capturable towns add a line showing their relationship state.
						if (town as CapturableTown != null)
						{
							rv += "\n" + CapturableTown.GetRelationshipPretty((town as CapturableTown).Alliance);
						}
						if (town.Owned)
						{
							// Income starts from the first building, cast to a recruit type, then
							// adds each production building's gold at its level. The level is
							// clamped to the last entry, so level 5 with 3 production entries uses
							// index 2.
							int income = ((RecruitBuildingType)town.Buildings[0].Type).Income;
							foreach (var b in town.Buildings)
							{
								if (b.Type is ProductionBuildingType)
								{
									var def = b.Type as ProductionBuildingType;
									int level = Mathf.Min(b.Level, def.Production.Length - 1);
									income += def.Production[level].Gold;
								}
							}
							rv = rv + "\nIncome " + income + "G";
						}
						return rv;
					}
					return string.Empty;
				},
				delegate(HeaderColumn column, Town town)
				{
					if (column.Name.StartsWith("Building"))
					{
						// Column names such as "Building2" give a building index of 2: the first 8
						// characters are skipped and the rest is parsed.
						int bi = int.Parse(column.Name.Substring("buidling".Length));
						AnimatedTextureAtlas atlas = FlowController.Instance.WorldTextures;
						if (town.Buildings.Count > bi)
						{
							// Slot 0 shows the town's own icon, while other slots show the first
							// frame of that building's world animation; a missing building gives
							// no icon.
							if (bi == 0)
							{
								var entry = atlas.FindEntry(town.Type.IconNames[town.Icon]);
								return entry;
							}
							else
							{
								var building = town.Buildings[bi];
								var frames = atlas.FindAnimation(building.Type.WorldIconName);
								return atlas.Entries[frames.Frames[0]];
							}
						}
					}
					return null;
				},
				m_discoveredTowns,
				ref m_firstTown,
				m_selectedTown,
				null,
				delegate(int i)
				{
					// Stores the index passed by the list as the selected town, which is fed back
					// into the list on the next draw.
					m_selectedTown = i;
				},
				delegate(Town t)
				{
					return true;
				},
				delegate(Town t)
				{
					// Centres the world view on the chosen town and closes the whole help menu
					// through the parent dialog.
					WorldUI.Instance.SetView(t.Position);
					transform.parent.GetComponent<HelpMenuUI>().CloseUI();
				}
			);
		}
	}
}
