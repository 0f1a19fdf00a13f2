/*
 * Applies a timed modifier to a creature. Apply adds stat, attribute and resistance deltas plus
 * any status skill, Update counts down once per call and executes the status skill, and End or
 * Cleanup subtracts the same deltas. ReadXml and WriteXml must keep the same field order.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class Buff : IXmlSerializable {
    public string SkillName;
    public int Duration = 0;
    public bool CombatOnly = false;

    public CreatureAttributes ModAttributes;
    public CreatureState ModStats;
    public CreatureResistances ModResistances;

    // Status Effect
    public Skill StatusSkill;
    public Creature StatusExecutor;

    /// <summary>
    /// A negative Duration never counts down, so such a buff stays active until Cleanup zeroes it.
    /// </summary>
    public bool IsActive {
        get {
            return (Duration != 0);
        }
    }

    /// <summary>
    /// Example: Duration 2 executes the status skill twice and expires on the second call; Duration
    /// 0 ends at once without executing.
    /// </summary>
    public void Update(BattleManager manager, Creature target) {
        if (Duration > 0) {
            Duration--;
            // If this is a status effect, cause it every turn
            if (StatusSkill != null && StatusExecutor != null) {
                List<Creature> targets;
                if (manager != null) {
                    targets = manager.SelectTarget(target, StatusSkill);
                } else {
                    targets = new List<Creature>();
                    targets.Add(target);
                }
                StatusSkill.Execute(manager, StatusExecutor.TotalLevel, StatusExecutor, targets, false);
            }
        }

        if (Duration == 0) {
            End(target);
        } else if (null != StatusSkill && StatusSkill.IsStatus) {
            target.StatusEffects |= StatusSkill.StatusEffects;
        }
    }

    public void Apply(Creature target) {
        target.ModStats += ModStats;
        target.ModAttributes += ModAttributes;
        target.ModResistances += ModResistances;
        if (null != StatusSkill) {
            target.Skills.Add(StatusSkill);
            if (StatusSkill.IsStatus) {
                target.StatusEffects |= StatusSkill.StatusEffects;
            }
        }

        target.UpdateStats();
    }
    
    public void Cleanup(Creature target) {
        target.ModStats -= ModStats;
        target.ModAttributes -= ModAttributes;
        target.ModResistances -= ModResistances;
        if (null != StatusSkill) {
            target.Skills.Remove(StatusSkill);
            // Clears every one of the skill's flag bits from the creature.
            target.StatusEffects &= ~StatusSkill.StatusEffects;
        }
        target.UpdateStats();
        Duration = 0;
    }
    
    public void End(Creature target) {
        Cleanup(target);
        MessageLog.AddMessage(SkillName + " has expired on " + GameUI.FormatCreatureName(target));
    }

    #region IXmlSerializable Members
    
    public System.Xml.Schema.XmlSchema GetSchema() {
        return null;
    }
    
    public void ReadXml(System.Xml.XmlReader reader) {
        reader.MoveToContent();
        reader.ReadStartElement();
        if (!reader.IsEmptyElement) {
            SkillName = reader.Read<string>();
            Duration = reader.Read<int>();
            CombatOnly = reader.Read<bool>();

            ModAttributes = reader.Read<CreatureAttributes>();
            ModStats = reader.Read<CreatureState>();
            ModResistances = reader.Read<CreatureResistances>();

            // Looks the skill up by name in Skill.GetSkills(); with no match, StatusSkill is null.
            // StatusExecutor is neither written nor read, so a loaded buff skips the per-turn
            // execution in Update while StatusExecutor stays null.
            string statusSkillName = reader.Read<string>();
            Skill skill = Array.Find(Skill.GetSkills(), s => s.Name == statusSkillName);
            StatusSkill = skill;
        }
        reader.ReadEndElement();
    }
    
    public void WriteXml(System.Xml.XmlWriter writer) {
        writer.Write(SkillName);
        writer.Write(Duration);
        writer.Write(CombatOnly);

        writer.Write(ModAttributes);
        writer.Write(ModStats);
        writer.Write(ModResistances);

        // A missing status skill is still written as a string, keeping the field count equal to
        // what ReadXml reads.
        string skillName = string.Empty;
        if (null != StatusSkill) {
            skillName = StatusSkill.Name;
        }
        writer.Write(skillName);
    }
    #endregion
}
