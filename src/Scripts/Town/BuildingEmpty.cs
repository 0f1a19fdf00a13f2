/// <summary>
/// Represents an empty lot. Selecting it always opens the type's dialog as a ConstructionUI,
/// passing the lot's index in the town's building list. When the player picks a type, the lot's
/// index is looked up again, the town constructs the building there, and TownUI instantiates it at
/// the matching lot location.
/// </summary>
public class BuildingEmpty : Building
{
    public BuildingEmpty() : base()
    {
    }

    public BuildingEmpty( Town town, BuildingType type ) : base( town, type )
    {
    }

	public override bool OnSelected( TownUI ui )
	{
		// Construct a building
		var dlg = UIManager.ShowDialog( Type.Dialog ) as ConstructionUI;
		dlg.Building = this;
		dlg.Lot = ui.Town.Buildings.IndexOf( this );
		dlg.OnGuiCallback = () =>
		{
			if( DefaultBuildingUI( ui ) )
			{
				m_activeDialog = null;
				return true;
			}
			return false;
		};
		dlg.OnConstruct = ( BuildingType bt ) =>
		{
            int lotIndex = ui.Town.Buildings.IndexOf( this );
			Building bld = m_town.ConstructBuilding( bt, lotIndex );
			ui.InstantiateBuilding( bld, ui.LotLocation[lotIndex] );
		};
		m_activeDialog = dlg;

		return true;
	}
}
