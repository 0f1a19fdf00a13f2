/*
 * Holds seven integer resistances, one per damage type, with lookup by DamageTypes and
 * component-wise +, - and scaling. Each operator builds a new instance and leaves its operands
 * unchanged, so target.ModResistances += x replaces the creature's object rather than editing it.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CreatureResistances {
    public int Neutral;
    public int Fire;
    public int Water;
    public int Air;
    public int Earth;
    public int Light;
    public int Dark;

    #region Operators

    /// <summary>
    /// The memberwise copy is fully independent, since every field is an int.
    /// </summary>
    public CreatureResistances Clone() {
        return base.MemberwiseClone() as CreatureResistances;
    }

    public int GetResistance(DamageTypes type) {
        switch (type) {
            case DamageTypes.Neutral:
                return Neutral;
            case DamageTypes.Fire:
                return Fire;
            case DamageTypes.Water:
                return Water;
            case DamageTypes.Air:
                return Air;
            case DamageTypes.Earth:
                return Earth;
            case DamageTypes.Light:
                return Light;
            case DamageTypes.Dark:
                return Dark;
        }
        // Unknown types throw here, while SetResistance ignores them silently.
        throw new Exception("Unknown damage type " + type.ToString());
    }

    public void SetResistance(DamageTypes type, int val) {
        switch (type) {
            case DamageTypes.Neutral:
                Neutral = val;
                break;
            case DamageTypes.Fire:
                Fire = val;
                break;
            case DamageTypes.Water:
                Water = val;
                break;
            case DamageTypes.Air:
                Air = val;
                break;
            case DamageTypes.Earth:
                Earth = val;
                break;
            case DamageTypes.Light:
                Light = val;
                break;
            case DamageTypes.Dark:
                Dark = val;
                break;
        }
    }

    public static CreatureResistances operator +(CreatureResistances l, CreatureResistances r) {
        CreatureResistances sum = new CreatureResistances();
        // Casts 0 to 6 to DamageTypes, so the first seven enum values must be these types; both
        // operands must be non-null.
        for (int i = 0; i < 7; i++) {
            DamageTypes type = (DamageTypes)i;
            sum.SetResistance(type, l.GetResistance(type) + r.GetResistance(type));
        }
        return sum;
    }

    public static CreatureResistances operator -(CreatureResistances l, CreatureResistances r) {
        CreatureResistances sum = new CreatureResistances();
        for (int i = 0; i < 7; i++) {
            DamageTypes type = (DamageTypes)i;
            sum.SetResistance(type, l.GetResistance(type) - r.GetResistance(type));
        }
        return sum;
    }

     /// <summary>
     /// Rounds with Mathf.RoundToInt, which sends halves to even: 5 × 0.5 gives 2 and 7 × 0.5 gives
     /// 4.
     /// </summary>
     public static CreatureResistances operator *(CreatureResistances l, float scale) {
        CreatureResistances sum = new CreatureResistances();
        for (int i = 0; i < 7; i++) {
            DamageTypes type = (DamageTypes)i;
            sum.SetResistance(type, Mathf.RoundToInt(l.GetResistance(type) * scale));
        }
        return sum;
    }


    #endregion
}
