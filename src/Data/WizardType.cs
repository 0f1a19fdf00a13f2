/*
 * Describes a selectable wizard as a Unity asset: display text, art, a building transform and one
 * WizardPower that modifies game values. GetWizards loads every such asset from the "Wizards"
 * resources folder once and shares that array with all callers. Each Apply/Adjust method passes
 * its input through unchanged unless Power matches the one case it handles.
 */
using System;
using UnityEngine;

[Serializable]
public class WizardType : ScriptableObject
{
    public string Name;
    public string Description;
    public string PowerDescription;
    public WizardPower Power;

    public string Icon;
    public string Portrait;
    public Texture Texture;

    
    public Transform Building;
    

    /// <summary>
    /// Filled on the first GetWizards call and never reset, so later callers get the same array
    /// instance and changes to it affect every caller.
    /// </summary>
    static WizardType[] s_wizards;
    public static WizardType[] GetWizards()
    {
        if (s_wizards == null)
        {
            // cache this off and don't reload it
            s_wizards = Array.ConvertAll<UnityEngine.Object, WizardType>(
                Resources.LoadAll("Wizards", typeof(WizardType)), (o) => { return (WizardType)o; });
        }

        return s_wizards;
    }

    public TownResources ApplyPowerResources(TownResources resources)
    {
        switch (Power)
        {
            case WizardPower.Gold:
                // Floors after the 10% boost, e.g. 95 gold becomes 104.5, which is stored as 104.
                resources.Gold = Mathf.FloorToInt(resources.Gold * 1.1f);
                break;
        }
        return resources;
    }

    public int ApplyPower(int xp)
    {
        switch (Power)
        {
            case WizardPower.XP:
                // Integer math truncates, e.g. 30 XP gives 3150 / 100 = 31.
                return xp * 105 / 100;
        }

        return xp;
    }

    public CreatureState ApplyPower(CreatureState state)
    {
        // The boost is applied to the result of Clone and that object is returned, not the
        // passed-in state.
        CreatureState cs = state.Clone();

        switch (Power)
        {
            case WizardPower.ATK:
                cs.Attack = Mathf.FloorToInt(cs.Attack * 1.15f);
                break;
            case WizardPower.DEF:
                cs.Defense = Mathf.FloorToInt(cs.Defense * 1.15f);
                break;
            case WizardPower.HP:
                // Floored, so small values may not change: 19 HP becomes 19.95, which floors back
                // to 19.
                cs.MaxHP = Mathf.FloorToInt(cs.MaxHP * 1.05f);
                break;
            case WizardPower.MP:
                cs.MaxMP = Mathf.FloorToInt(cs.MaxMP * 1.05f);
                break;
        }

        return cs;
    }

    public float AdjustTreasure(float magicQuality)
    {
        switch (Power)
        {
            case WizardPower.Items:
                // Only this branch rounds down to a whole number, e.g. 2.5 becomes 2.75, then 2;
                // other powers keep the fraction.
                magicQuality = Mathf.FloorToInt(magicQuality * 1.10f);
                break;
        }

        return magicQuality;
    }
}
