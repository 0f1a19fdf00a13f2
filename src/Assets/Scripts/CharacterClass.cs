/*
 * Defines the data for a character class and the rules that change a creature through it. LevelUp
 * adds the per-level stat bonus, hands out attribute points either randomly or from a supplied
 * set, and teaches the skills tied to the new level. SwitchClass moves a character into this class
 * and removes equipment it can no longer use. The two restriction checks decide whether a switch
 * is allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ClassSkill {
    public int Level;
    public Skill Skill;
}

[Serializable]
public class ClassSkillSet {
    public int Level;
    public List<Skill> Skills;
}

[Serializable]
public class ClassRescrictions {
    public List<CharacterClass> AllowedClasses;
    public List<Skill> RequiredSkills;
    public int MinLevel;
}

[Serializable]
public class CharacterClass : ScriptableObject {
    public string Race;
    public string[] Sexes;
    public string Description;

    public int XpModifier = 100;
    public int StatPoints = 5;
    public Attribute PrimaryAttribute;
    public Attribute SecondaryAttribute;

    public CreatureState BaseState;
    public CreatureState LevelUpBonus;
    public CreatureResistances BaseResistances;
    public Skill BaseAttack;

    public bool ImmuneToStun;
    public bool ImmuneToDeathBlow;

    public List<WeaponClass> AllowedWeapons;
    public List<ArmorClass> AllowedArmor;

    public List<ClassSkill> ClassSkills;
    public List<ClassSkillSet> ClassSkillSet;
    public List<EquippableItem> StartingEquipment;
    public ClassRescrictions Restrictions;

    public string Name { get { return name; } }

    public void LevelUp(Creature c, CreatureAttributes levelUpAttr) {
        // Keeps the surplus above NextLevelXP, floored at 0; for example, XP 1200 with NextLevelXP
        // 1000 leaves 200.
        c.XP = (long) Mathf.Max(0, c.XP - c.NextLevelXP);
        c.Level++;
        c.BaseStats.Attack += LevelUpBonus.Attack;
        c.BaseStats.Defense += LevelUpBonus.Defense;
        c.BaseStats.Dodge += LevelUpBonus.Dodge;
        c.BaseStats.Critical += LevelUpBonus.Critical;
        c.BaseStats.MaxHP += LevelUpBonus.MaxHP;
        c.BaseStats.MaxMP += LevelUpBonus.MaxMP;

        // A non-Character creature reaching level 1 gets no attribute points and no skill-set
        // skill, but it still gets the stat bonuses and level-1 ClassSkills.
        if (c.Level == 1 && !(c is Character)) {
        } else if (null == levelUpAttr) {
            // If there is no pre-existing attribute distribution, randomly distribute them
            int availablePoints = c.Class.StatPoints;
            // Points come from StatPoints: primary first, then secondary, then the other four
            // attributes, each draw capped by what remains. Example: StatPoints 5, a primary draw
            // of 3 and a secondary draw of 2 leave nothing for the rest.
            int rand = MyRandom.Range(2, 4);
            rand = Mathf.Min(rand, availablePoints);
            availablePoints -= rand;
            c.BaseAttributes.SetAttribute(c.Class.PrimaryAttribute, c.BaseAttributes.GetAttribute(c.Class.PrimaryAttribute) + rand);
            int rand2 = MyRandom.Range(1, 3);
            rand2 = Mathf.Min(rand2, availablePoints);
            availablePoints -= rand2;
            c.BaseAttributes.SetAttribute(c.Class.SecondaryAttribute, c.BaseAttributes.GetAttribute(c.Class.SecondaryAttribute) + rand2);

            // Casts 0 to 5 to Attribute, so the first six enum values must be the six attributes.
            for (int i = 0; i < 6; i++) {
                Attribute att = (Attribute)i;
                if(att == c.Class.PrimaryAttribute) continue;
                if(att == c.Class.SecondaryAttribute) continue;
                int randNew = MyRandom.Range(0, 2);
                randNew = Mathf.Min(randNew, availablePoints);
                availablePoints -= randNew;
                int val = c.BaseAttributes.GetAttribute(att) + randNew;
                c.BaseAttributes.SetAttribute((Attribute)i, val);
            }

            // Add skills
            ClassSkillSet skills = c.Class.ClassSkillSet.Find(s => s.Level == c.Level);
            if (null != skills) {
                // Takes one skill, via FromArray, from the set whose Level equals the new level.
                Skill skill = skills.Skills.FromArray();
                c.TeachSkill(skill, false);
                if(c is Character) {
                    ((Character)c).FavoriteSkill(skill); // only characters have favourites
                }
            }

        } else {
            // Adds a supplied distribution as given, without checking it against StatPoints.
            c.BaseAttributes = c.BaseAttributes + levelUpAttr;
        }

        TeachSkills(c, false, c.Level, c.Level);
        // Recalculate Ability Scores (defense goes up, etc)
        c.UpdateStats();
    }

    public void TeachSkills(Creature c, bool broadcast, int minLevel, int maxLevel) {
        foreach (var s in ClassSkills) {
            if (s.Skill != null && s.Level >= minLevel && s.Level <= maxLevel) {
                Skill sk = s.Skill;
                c.TeachSkill(sk, broadcast);
            }
        }
    }

    public void SwitchClass(Character c) {
        if (c.Class == this) return;
        c.Class = this;
        // Adds this class's resistances on top of the current ones; the previous class's
        // resistances are not subtracted here.
        c.BaseResistances += BaseResistances;
        // Banks the old level in BaseLevel and restarts at level 1, so only ClassSkills of levels
        // 0 and 1 are taught.
        c.BaseLevel += c.Level;
        c.Level = 1;
        TeachSkills(c, false, 0, c.Level);

        // check equipment
        for (int i = 0; i < 7; i++) {
            EquipmentSlots slot = (EquipmentSlots)i;
            EquippableItem item = c.Equipment.GetItem(slot);
            if (null != item && !item.CanEquip(c, slot)) {
                c.Equipment.SetItem(slot, null);
                Game.Inventory.Add(item);
            }
        }

        c.UpdateStats();
        c.PortraitBackground = null;
    }

    public bool MeetRestrictions(Character c) {
        if (c.Class == this) return false;
        if (null == Restrictions) return true;
        bool level = c.Level >= Restrictions.MinLevel;
        // An empty AllowedClasses list accepts any current class.
        bool classes = Restrictions.AllowedClasses.Count == 0 || Restrictions.AllowedClasses.Contains(c.Class);
        bool skills = true;
        foreach (Skill s in Restrictions.RequiredSkills) {
            if (!c.Skills.Contains(s)) {
                skills = false;
                break;
            }
        }
        return level && classes && skills;
    }

    public bool MeetRandomRestrictions(Character c) {
        if (c.Class == this) return false;
        if (null == Restrictions) return true;

        int levelReq = Restrictions.MinLevel;
        // Replaces the skill check with five extra levels per required skill; for example,
        // MinLevel 10 with two required skills needs level 20.
        levelReq += 5 * Restrictions.RequiredSkills.Count;

        bool level = c.Level >= levelReq;
        bool classes = Restrictions.AllowedClasses.Count == 0 || Restrictions.AllowedClasses.Contains(c.Class);
        return level && classes;
    }
}
