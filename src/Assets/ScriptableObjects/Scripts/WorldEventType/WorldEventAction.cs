/*
 * A single write to a WorldDB variable; Quest.ApplyActions runs a quest type's actions through
 * Apply.
 */
using UnityEngine;

[System.Serializable]
public class WorldEventAction {
    public string Variable;
    public int Value;

    public WorldEventActions Action;

    public void Apply() {
        switch (Action) {
        // Unrecognised actions fall through to Set, so they overwrite the variable rather than
        // adjust it.
        default:
        case WorldEventActions.Set:
            WorldDB.SetValue(Variable, Value);
            break;

        case WorldEventActions.Adjust:
            WorldDB.AdjustValue(Variable, Value);
            break;
        }
    }
}
