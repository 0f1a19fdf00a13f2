using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

/*
    The values of these don't mean anything, all formulas use Level=20 as default
    The scale is as follows:
     0 - very low ability
    20 - average ability
    40 - high ability
    60 - highest ability for humans (Angels and above can exceed this)

    Smaller scales aren't interesting as it doesn't add much detail to a formula
    Larger than 60 won't be reachable by humans
*/
[Serializable]
public class CreatureAttributes {
    public int Strength = 0; // Increases attack power and damage
    public int Endurance = 0; // Increases defense increases damage reduction
    public int Agility = 0; // Increases dodge and critical, allows for access to higher level equipment
    public int Speed = 0; // Increases turn speed (20% per lvl), increases movement (x0.05 per lvl, max 20% faster?)
    public int Intelligence = 0; // Increases MP and spell damage, allows for access to higher level equipment
    public int Will = 0; // Increases HP

    #region Operators

    /// <summary>
    /// All fields are ints, so this member-wise copy is a full copy.
    /// </summary>
    public CreatureAttributes Clone() {
        return base.MemberwiseClone() as CreatureAttributes;
    }

    public int GetAttribute(Attribute attr) {
        switch (attr) {
            case Attribute.Strength:
                return Strength;
            case Attribute.Endurance:
                return Endurance;
            case Attribute.Agility:
                return Agility;
            case Attribute.Speed:
                return Speed;
            case Attribute.Intelligence:
                return Intelligence;
            case Attribute.Will:
                return Will;
        }
        // Any value outside the six attributes throws here.
        throw new Exception("Unknown attribute " + attr.ToString());
    }

    /// <summary>
    /// Unknown attributes are ignored silently here, unlike in GetAttribute.
    /// </summary>
    public void SetAttribute(Attribute attr, int val) {
        switch(attr) {
            case Attribute.Strength:
                Strength = val;
                break;
            case Attribute.Endurance:
                Endurance = val;
                break;
            case Attribute.Agility:
                Agility = val;
                break;
            case Attribute.Speed:
                Speed = val;
                break;
            case Attribute.Intelligence:
                Intelligence = val;
                break;
            case Attribute.Will:
                Will = val;
                break;
        }
    }

    /// <summary>
    /// Relies on Attribute having exactly these six values at 0..5. The operators always return a
    /// new instance and leave both operands unchanged.
    /// </summary>
    public static CreatureAttributes operator +(CreatureAttributes l, CreatureAttributes r) {
        CreatureAttributes sum = new CreatureAttributes();
        for (int i = 0; i < 6; i++) {
            Attribute attr = (Attribute)i;
            sum.SetAttribute(attr, l.GetAttribute(attr) + r.GetAttribute(attr));
        }
        return sum;
    }

    public static CreatureAttributes operator -(CreatureAttributes l, CreatureAttributes r) {
        CreatureAttributes sum = new CreatureAttributes();
        for (int i = 0; i < 6; i++) {
            Attribute attr = (Attribute)i;
            sum.SetAttribute(attr, l.GetAttribute(attr) - r.GetAttribute(attr));
        }
        return sum;
    }

    /// <summary>
    /// Mathf.RoundToInt rounds halves to even, e.g. 5 * 0.5 = 2.5 becomes 2, and 7 * 0.5 = 3.5
    /// becomes 4.
    /// </summary>
    public static CreatureAttributes operator *(CreatureAttributes l, float scale) {
        CreatureAttributes sum = new CreatureAttributes();
        for (int i = 0; i < 6; i++) {
            Attribute attr = (Attribute)i;
            sum.SetAttribute(attr, Mathf.RoundToInt(l.GetAttribute(attr) * scale));
        }
        return sum;
    }

    #endregion
}
