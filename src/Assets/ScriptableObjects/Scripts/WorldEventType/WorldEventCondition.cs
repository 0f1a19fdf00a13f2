/*
 * Compares a WorldDB variable with a fixed value; Quest.ApplyActions uses lists of these to decide
 * whether a follow-up event fires.
 */
using System;

[Serializable]
public class WorldEventCondition {
    public string Variable;
    public int Value;

    public WorldEventConditions Action;

    public bool Evaluate() {
        // The world value is always the left operand, so Less means the world value is below
        // Value.
        int val = WorldDB.GetValue(Variable);
        switch (Action) {
        // Unrecognised comparisons behave as Equal.
        default:
        case WorldEventConditions.Equal:
            return val == Value;

        case WorldEventConditions.NotEqual:
            return val != Value;
        case WorldEventConditions.Less:
            return val < Value;

        case WorldEventConditions.LessEqual:
            return val <= Value;

        case WorldEventConditions.Greater:
            return val > Value;

        case WorldEventConditions.GreaterEqual:
            return val >= Value;
        }
    }
}
