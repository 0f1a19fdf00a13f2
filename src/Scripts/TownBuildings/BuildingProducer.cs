/*
 * A building that adds its type's production for its current level to the world's shared resources
 * each turn. When selected, it opens a farm dialog that describes that output.
 */
using UnityEngine;
using System;

public class BuildingProducer : Building
{
    public BuildingProducer()
    {
    }

    public BuildingProducer( Town town, ProductionBuildingType type )
        : base( town, type )
    {
    }

    public override void UpdateTurn()
    {
        ProductionBuildingType myType = Type as ProductionBuildingType;

        // Levels past the end of the table reuse its last entry; e.g. Level 4 with 3 entries reads
        // index 2.
        int index = Mathf.Min(Level, myType.Production.Length - 1);

        Game.World.Resources += myType.Production[ index ];
    }

    public override bool OnSelected(TownUI ui)
    {
        FarmUI farmUI = UnityEngine.Object.Instantiate(Type.Dialog) as FarmUI;
        // The town UI stays disabled until the dialog callback sees DefaultBuildingUI return true,
        // which destroys the dialog and re-enables it.
        ui.enabled = false;
        farmUI.GetComponent<FarmUI>().OnGuiCallback = () =>
        {
            if (DefaultBuildingUI(ui))
            {
                UnityEngine.Object.Destroy(farmUI.gameObject);
                ui.enabled = true;
                return true;
            }
            return false;
        };

        ProductionBuildingType producer = Type as ProductionBuildingType;

        // Evaluated on each call, so the text follows the building's current level after an
        // upgrade.
        farmUI.GetComponent<FarmUI>().GetDescription = () =>
        {
            int index = Mathf.Min(Level, producer.Production.Length - 1);

            var pile = producer.Production[index];

            return "This buildng produces " + pile.GetTreasureDescription();
        };

        farmUI.GetComponent<FarmUI>().Building = this;

        return true;
    }
}
