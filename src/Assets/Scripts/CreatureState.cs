/*
 * Holds eight integer combat stats, current and maximum HP and MP plus four ratings, with
 * component-wise +, - and scaling that each return a new instance. Because HP and MP are combined
 * like the other fields, adding a delta changes current values as well as maximums.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class CreatureState {
    public int HP;
    public int MaxHP;
    public int MP;
    public int MaxMP;

    public int Attack; // Increases damage dealt
    public int Defense; // Increases damage negated
    public int Dodge; // Increases chance of a miss
    public int Critical; // Increases chance of a critical

    #region Operators

    /// <summary>
    /// Copies are independent because every field is an int.
    /// </summary>
    public CreatureState Clone() {
        return base.MemberwiseClone() as CreatureState;
    }

    // ok...this is ugly but I don't feel like trying to serialize an array out
    public static CreatureState operator +(CreatureState l, CreatureState r) {
        // Both operands must be non-null; each field is summed on its own, with no clamping of HP
        // to MaxHP or MP to MaxMP.
        CreatureState sum = new CreatureState { 
            HP = l.HP + r.HP, 
            MaxHP = l.MaxHP + r.MaxHP, 
            MP = l.MP + r.MP, 
            MaxMP = l.MaxMP + r.MaxMP, 
            Attack = l.Attack + r.Attack, 
            Defense = l.Defense + r.Defense, 
            Dodge = l.Dodge + r.Dodge, 
            Critical = l.Critical + r.Critical
        };

        return sum;
    }

    public static CreatureState operator -(CreatureState l, CreatureState r) {
        CreatureState sum = new CreatureState { 
            HP = l.HP - r.HP, 
            MaxHP = l.MaxHP - r.MaxHP, 
            MP = l.MP - r.MP, 
            MaxMP = l.MaxMP - r.MaxMP, 
            Attack = l.Attack - r.Attack, 
            Defense = l.Defense - r.Defense, 
            Dodge = l.Dodge - r.Dodge, 
            Critical = l.Critical - r.Critical
        };

        return sum;
    }

    /// <summary>
    /// Rounds each field with Mathf.RoundToInt, halves to even; for example, MaxHP 45 scaled by 0.5
    /// is 22.5, which gives 22.
    /// </summary>
    public static CreatureState operator *(CreatureState l, float scale) {
        CreatureState sum = new CreatureState {
            HP = Mathf.RoundToInt(l.HP * scale),
            MaxHP = Mathf.RoundToInt(l.MaxHP * scale),
            MP = Mathf.RoundToInt(l.MP * scale),
            MaxMP = Mathf.RoundToInt(l.MaxMP * scale),
            Attack = Mathf.RoundToInt(l.Attack * scale),
            Defense = Mathf.RoundToInt(l.Defense * scale),
            Dodge = Mathf.RoundToInt(l.Dodge * scale),
            Critical = Mathf.RoundToInt(l.Critical * scale)
        };

        return sum;
    }

    #endregion
}
