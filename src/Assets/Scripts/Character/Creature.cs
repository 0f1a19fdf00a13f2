using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Creature provides one time of being in a battle. Tracks health, buffs, etc.
/// </summary>
[XmlInclude(typeof(Monster))]
[XmlInclude(typeof(Character))]
public class Creature : IXmlSerializable
{
    public bool Active { get; set; }    // For party list, if a character is active in the party
    
    [XmlIgnore]
    public GameObject Object { get; set; }
	
    [XmlIgnore]
	public Party Party { get; set; }

    public string Name;

    [XmlIgnore]
    public CharacterClass Class;
    public string ClassName
    {
        get { return Class.Name; }
        // If no class has this name, Class becomes null and the getter then throws. ClassManager
        // must have its classes loaded before this setter runs.
        set 
        { 
            var list = ClassManager.Instance.Classes;
            var charClass = list.Find(cc => cc.Name == value);
            Class = charClass;
        }
    }

    public int Level;
    public int BaseLevel;
    
    [XmlIgnore]
    public int TotalLevel
    {
        get { return BaseLevel + Level; }
    }    
    
    public long XP;
    
    public long NextLevelXP
    {
        // This is computed in int and then widened to long. For example, TotalLevel 5 needs 2500
        // XP, and values stay in int range up to TotalLevel 4634.
        get { return TotalLevel * TotalLevel * 100; }
    }

    /// <summary>
    /// Base stats define a bunch of stuff. Since HP and MP are stored here, we must copy in 
    /// these values from SnapshotForSave.
    /// </summary>
    public CreatureState BaseStats;
    public CreatureAttributes BaseAttributes;
    public CreatureResistances BaseResistances;

    /// <summary>
    /// Modified stats are purely additive values. Used for purpose of buffs,
    /// non-permanent power shifts, and also handy when dealing with Party.ItemEffect.
    /// </summary>
    public CreatureState ModStats;
    public CreatureAttributes ModAttributes;
    public CreatureResistances ModResistances;

    /// <summary>
    /// Actual stats, attr, resistances updated based on equipment.
    /// </summary>
    public CreatureState Stats;
    public CreatureAttributes Attributes;
    public CreatureResistances Resistances;

    public EquipmentSet Equipment;

    public List<Buff> Buffs = new List<Buff>();

    BattleRow m_battleRow;
    BattlePosition m_battlePos;

    /// <summary>
    /// Equipmetn based and skill based abilties. No activated abilities are stored here. Use AttackSkill
    /// instead.
    /// </summary>
	[SaveLoadDeprecated(17)]
    public List<BattleEffect> Effects { get; private set; }

    public SkillList SkillList;
    // Attack skill is based on CharacterClass now.

    public StatusEffects StatusEffects;

    // Required for Serialization
    public Creature() { }

    protected Creature(CharacterClass classType)
    {
        Class = classType;
        Effects = new List<BattleEffect>();
        SkillList = new SkillList();
        BaseStats = new CreatureState();
        BaseResistances = new CreatureResistances();
        BaseAttributes = new CreatureAttributes();
        Stats = new CreatureState();
        Resistances = new CreatureResistances();
        Attributes = new CreatureAttributes();
        ModStats = new CreatureState();
        ModResistances = new CreatureResistances();
        ModAttributes = new CreatureAttributes();
    }

    /// <summary>
    /// Debugging helper function.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[Creature: Name={0}]", Name);
    }

    [XmlIgnore]
    public BattleRow BattleRow
    {
        get { return m_battleRow; }
        set { m_battleRow = value; }
    }

    [XmlIgnore]
    public BattlePosition BattlePosition
    {
        get { return m_battlePos; }
        set { m_battlePos = value; }
    }
    [XmlIgnore]
    public Skill AttackSkill
    {
        get { return Class.BaseAttack; }
    }

	[XmlIgnore]
    public List<Skill> Skills
    {
        get { return SkillList.Skills; }
    }

    /// <summary>
    /// Heals a targeted amount of points and returns the amount healed.
    /// </summary>
    public int Heal(int heal)
    {
        // A negative amount still heals. HP is capped at MaxHP and the return is the real gain,
        // which is 0 at full health.
        heal = Mathf.Abs(heal);
        int oldHP = Stats.HP;
        Stats.HP = Mathf.Min(Stats.HP + heal, Stats.MaxHP);
        int healed = Stats.HP - oldHP;
        return healed;
    }

    /// <summary>
    /// Inflicts damage, reduced by damageType percentage. Returns damage actually done.
    /// </summary>
    /// <param name="damage">Damage to inflict.</param>
    /// <param name="damageType">Type of damage to inflict.</param>
    /// <returns></returns>
    public int Damage(int damage, DamageTypes damageType)
    {
        // Integer math truncates. For example, resist 25 turns 40 damage into 40 * 75 / 100 = 30.
        // A resist above 100 makes the amount negative, which raises HP up to MaxHP.
        int resist = Resistances.GetResistance(damageType);
        int adjustedDamage = (damage * (100 - resist) / 100);

        int oldHP = Stats.HP;
        Stats.HP = Mathf.Min(Stats.HP - adjustedDamage, Stats.MaxHP);
        // The return value is the actual HP lost after capping.
        adjustedDamage = oldHP - Stats.HP;

        Effects.Add(new BattleEffectDamage(adjustedDamage, damageType));

        // The DamageTaken statistic records the raw damage, not the amount after resistance.
        if (damage > 0 && this is Character)
        {
            ((Character)this).Info.AdjustValue("DamageTaken", damage);
        }

        if (Status != CreatureStatus.Alive)
        {
            // End does not remove buffs from the list, so this loop can iterate Buffs directly.
            foreach (Buff buff in Buffs)
            {
                if (buff.CombatOnly == true)
                {
                    buff.End(this);
                }
            }

            if (this is Monster)
            {
                Game.MonsterKilled(this as Monster);
                string name = "# " + Name + " Killed";
                Game.AdjustWizardStat(name, 1);
                Game.AdjustWizardStat("MonsterKilled", 1);
                
                int killCount = WorldDB.AdjustValue(name, 1);
                // The count returned for this name drives the message, so it appears only on the
                // first kill of this monster type.
                if (killCount == 1)
                {
                    MessageLog.AddMessage("New monster entry: " + GameUI.FormatColor(Name, Color.yellow));
                }
            }
            else
            {
                // Any creature that is not a Monster is cast to Character here.
                Game.HeroKilled();
                ((Character)this).Info.AdjustValue("Deaths", 1);
                Game.AdjustWizardStat("HeroDeaths", 1);
                
                bool showMessage = true;

                // In adventure mode this needs a GameObject named AdventureManager with a
                // TurnManager. During battle turns the death message is suppressed.
                if (Game.CurrentMode == GameMode.Adventure)
                {
                    TurnManager turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();

                    if (turnManager.Mode == TurnManager.TurnModes.Battle)
                    {
                        showMessage = false;
                    }
                }

                if (showMessage)
                {
                    MessageLog.AddMessage(Name + " was killed!", Color.red);
                }

                TutorialManager.SetState("CharacterKilled", true);
            }
        }

        return adjustedDamage;
    }

    public int GetAttackTime()
    {
        // For example, Speed 20 gives floor(sqrt(100)) * 2 = 20, so max is 80. From Speed 500 the
        // offset reaches 100 and max stops at 1.
        int offset = Mathf.FloorToInt(Mathf.Sqrt((Attributes.Speed * 5)) * 2);
        int max = Mathf.Max(1, 100 - offset);
        int rndPart = max + RandomEx.RollDie(4, 10); // Makes for a 1-2 second attack at the fastest

        int time = RandomEx.RollDie(2, 6);
        // The larger of the two rolls becomes the attack time.
        time = Mathf.Max(time, rndPart);

        return time;
    }
	
    /// <summary>
    /// Assigns best/appropriate starting equipment to a character.
    /// </summary>
    public void SetStartingEquipment()
    {
        foreach (var startingItem in Class.StartingEquipment)
        {
            var item = ItemGenerator.Instantiate<EquippableItem>(startingItem);
            EquipItem(item);
        }

        UpdateStats();
        Heal();
    }

    /// <summary>
    /// Equip an item, evicting whatever was in the slot already to the inventory.
    /// </summary>
    /// <param name="item"></param>
    private void EquipItem(EquippableItem item)
    {
        // An item that cannot be equipped is skipped without notice. An item already in the slot
        // moves to Game.Inventory.
        if (item.CanEquip(this, item.GetSlot()))
        {
            EquipmentSlots slot = item.GetSlot();

            Item existingItem = Equipment.GetItem(slot);
            if (null != existingItem)
            {
                Game.Inventory.Add(existingItem);
            }

            Equipment.SetItem(slot, item);

            UpdateStats();
        }
    }

    public CreatureStatus Status
    {
        get
        {
            // Any HP at or below zero counts as Dead, and only positive HP is Alive.
            if (Stats.HP < -10000) return CreatureStatus.Dead;
            if (Stats.HP < -100) return CreatureStatus.Dead;
            if (Stats.HP <= 0) return CreatureStatus.Dead;

            return CreatureStatus.Alive;
        }
    }

    /// <summary>
    /// Update combat stats based on base state and equipped items. Also clamps values to
    /// make sure nothing is too out of whack, like attack.
    /// </summary>
    public void UpdateStats()
    {
        // Remember the health and mp before we overwrite everything.
        CreatureState oldStats = BaseStats.Clone();

        // Before the first call Stats may be null, and then current HP and MP come from BaseStats.
        if (Stats != null)
        {
            oldStats = Stats.Clone();
        }


        // The order is wizard power, equipment, passive skills, Mod values, then the clamp.
        // Attribute bonuses are added after the clamp, further down.
        Stats = Game.CurrentWizard.ApplyPower(BaseStats);
        Stats = ApplyEquipmentToStats(Stats, Equipment);
        Stats = ApplySkillsToStats(Stats);
        Stats = Stats + ModStats;
        Stats = ClampStats(Stats);

        // Attributes need to be clamped, too. We don't want negative-attribute characters.
        Attributes = ApplyEquipmentToAttributes(BaseAttributes, Equipment);
        Attributes = ApplySkillsToAttributes(Attributes);
        Attributes = Attributes + ModAttributes;
        // Monster difficulty scaling comes before the clamp, so scaled attributes still have a
        // floor of 1.
        if (this is Monster)
        {
            Attributes = ApplyDifficultyToAttributes(Attributes);
        }
        Attributes = ClampAttributes(Attributes);

        Resistances = ApplyEquipmentToResistances(BaseResistances, Equipment);
        Resistances = ApplySkillsToResistances(Resistances);
        Resistances = Resistances + ModResistances;

        // Processing attributes impacts should go last
        Stats = ApplyAttributesToStats(Stats, Attributes);
        if (this is Monster)
        {
            Stats = ApplyDifficultyToStats(Stats);
        }

        // Current health and mana need to be copied in.
        Stats.HP = Mathf.Min(oldStats.HP, Stats.MaxHP);
        Stats.MP = Mathf.Min(oldStats.MP, Stats.MaxMP);
    }

    public static CreatureState ClampStats(CreatureState baseState)
    {
        CreatureState newStats = baseState.Clone();
        newStats.Attack = Mathf.Max(1, newStats.Attack);
        newStats.Defense = Mathf.Max(1, newStats.Defense);
        newStats.Dodge = Mathf.Max(0, newStats.Dodge);
        newStats.Critical = Mathf.Max(0, newStats.Critical);
        newStats.MaxHP = Mathf.Max(1, newStats.MaxHP);
        newStats.MaxMP = Mathf.Max(0, newStats.MaxMP);

        return newStats;
    }

    public static CreatureAttributes ClampAttributes(CreatureAttributes baseAttributes)
    {
        CreatureAttributes newAttributes = baseAttributes.Clone();

        for (int i = 0; i < 6; i++)
        {
            int attr = newAttributes.GetAttribute((Attribute)i);
            attr = Mathf.Max(1, attr);
            newAttributes.SetAttribute((Attribute)i, attr);
        }
        
        return newAttributes;
    }

    public static CreatureAttributes ApplyEquipmentToAttributes(CreatureAttributes baseAttributes, EquipmentSet equipment)
    {
        CreatureAttributes attributes = baseAttributes.Clone();

        // Seven equipment slots, indexed 0 to 6. Each item's six attributes are added on top.
        for (int i = 0; i < 7; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);

            if (null != item)
            {
                for (int attr = 0; attr < 6; attr++)
                {
                    attributes.SetAttribute((Attribute)attr, item.Attributes.GetAttribute((Attribute)attr) + attributes.GetAttribute((Attribute)attr));
                }
            }
        }

        return attributes;
    }

    public static CreatureResistances ApplyEquipmentToResistances(CreatureResistances baseResistances, EquipmentSet equipment)
    {
        CreatureResistances resistances = baseResistances.Clone();

        for (int i = 0; i < 7; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);

            if (null != item)
            {
                // Damage types 0 to 6 are summed for each equipped item.
                for (int r = 0; r < 7; r++)
                {
                    resistances.SetResistance((DamageTypes)r, item.Resistances.GetResistance((DamageTypes)r) + resistances.GetResistance((DamageTypes)r));
                }
            }
        }

        return resistances;
    }

    public static CreatureState ApplyEquipmentToStats(CreatureState baseState, EquipmentSet equipment)
    {
        CreatureState stats = baseState.Clone();

        for (int i = 0; i < 7; ++i)
        {
            EquippableItem item = equipment.GetItem((EquipmentSlots)i);

            if (null != item)
            {
                stats.Attack += item.State.Attack;
                stats.Defense += item.State.Defense;
                stats.Dodge += item.State.Dodge;
                stats.Critical += item.State.Critical;
                stats.MaxHP += item.State.MaxHP;
                stats.MaxMP += item.State.MaxMP;
            }
        }

        return stats;
    }

    public static CreatureState ApplyAttributesToStats(CreatureState baseState, CreatureAttributes attr)
    {
        CreatureState stats = baseState.Clone();
        
        // For example, Strength 12, Agility 8, Endurance 10 and Speed 8 give MaxHP +20, Attack
        // +16, Defense +13 and Dodge +4.
        stats.MaxHP += 2 * attr.Endurance;
        stats.MaxMP += 2 * attr.Will;
        stats.Attack += attr.Strength + attr.Agility / 2;
        stats.Defense += attr.Agility + attr.Endurance / 2;

        // Speed accounts for a small chunk of dodging chance as well.
        stats.Dodge += Mathf.FloorToInt(Mathf.Sqrt(attr.Speed + attr.Agility));

        return stats;
    }

    /// <summary>
    /// All baseline creatures get stats increased by difficulty under some conditions.
    /// </summary>
    /// <param name="baseState"></param>
    /// <returns></returns>
    public CreatureState ApplyDifficultyToStats(CreatureState baseState)
    {
        CreatureState stats = baseState.Clone();

        // Difficulty: Super easy for the first, say, six levels of game. It is also improved
        // with level, so it doesn't really matter if the player is level four or whatnot.
        // LevelDif is the difference in levels beyond the base number of six levels.
        int baseLevel = Game.Difficulty.MonsterScaleBaseLevel;
        float statsPerLevel = Game.Difficulty.MonsterLevelStatsScale;
        float statScale = Game.Difficulty.MonsterStatsScale;

        // At or below the base level only statScale applies. For example, Level 10, base 6 and 0.1
        // per level give 0.4, so MaxHP 50 becomes 70, and with scale 1.5 it becomes 105.
        float levelDif = Mathf.Max(0, Level - baseLevel) * statsPerLevel;
        stats.MaxHP += Mathf.FloorToInt(stats.MaxHP * levelDif);
        stats.MaxHP = (int)(stats.MaxHP * statScale);
        stats.MaxMP += Mathf.FloorToInt(stats.MaxMP * levelDif);
        stats.MaxMP = (int)(stats.MaxMP * statScale);
        stats.Attack += Mathf.FloorToInt(stats.Attack * levelDif);
        stats.Attack = (int)(stats.Attack * statScale);

        stats.Defense += Mathf.FloorToInt(stats.Defense * levelDif);
        stats.Defense = (int)(stats.Defense * statScale);

        return stats;
    }

    /// <summary>
    /// Creatures have their attributes scaled by difficulty as they level up.
    /// </summary>
    /// <param name="baseAttr"></param>
    /// <returns></returns>
    public CreatureAttributes ApplyDifficultyToAttributes(CreatureAttributes baseAttr)
    {
        CreatureAttributes attributes = baseAttr.Clone();

        // Difficulty: Super easy for the first, say, six levels of game. It is also improved
        // with level, so it doesn't really matter if the player is level four or whatnot.
        // LevelDif is the difference in levels beyond the base number of six levels.
        int baseLevel = Game.Difficulty.MonsterAttrScaleBaseLevel;
        float baseChangePerLevel = Game.Difficulty.MonsterLevelAttrScale;
        float changeScale = Game.Difficulty.MonsterAttrScale;

        float levelDif = Mathf.Max(0, Level - baseLevel) * baseChangePerLevel;
        for (int i = 0; i < 6; i++)
        {
            Attribute attr = (Attribute)i;
            int value = baseAttr.GetAttribute(attr);
            // The result is floored. For example, value 10 with levelDif 0.4 and scale 1.2 gives
            // 16.8, which becomes 16.
            float modifiedValue = value + (value * levelDif);
            modifiedValue *= changeScale;
            attributes.SetAttribute(attr, Mathf.FloorToInt(modifiedValue));
        }

        return attributes;
    }

    public CreatureState ApplySkillsToStats(CreatureState baseState)
    {
        CreatureState stats = baseState.Clone();

        foreach (Skill skill in Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                stats = passive.ApplyToStats(stats);
            }
        }

        return stats;
    }

    public CreatureAttributes ApplySkillsToAttributes(CreatureAttributes baseAttr)
    {
        CreatureAttributes attributes = baseAttr.Clone();

        foreach (Skill skill in Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                attributes = passive.ApplyToAttributes(attributes);
            }
        }

        return attributes;
    }

    public CreatureResistances ApplySkillsToResistances(CreatureResistances baseResist)
    {
        CreatureResistances resistances = baseResist.Clone();

        foreach (Skill skill in Skills)
        {
            if (skill is PassiveSkill)
            {
                PassiveSkill passive = skill as PassiveSkill;
                resistances = passive.ApplyToResistances(resistances);
            }
        }

        return resistances;
    }

    public void Heal()
    {
        Stats.HP = Stats.MaxHP;
        Stats.MP = Stats.MaxMP;
    }

    public bool AddBuff(Buff buff)
    {
        return AddBuff(buff, true);
    }
    
    /// <summary>
    /// A buff matches by SkillName first, and a status buff can also match by equal non-None
    /// StatusEffects. When stacking is off, any match refuses the new buff. Otherwise the existing
    /// buff is extended, or replaced when the new one is stronger. Returns false only when refused.
    /// </summary>
    public bool AddBuff(Buff buff, bool stackDuration)
    {
        // Look for an existing buff of the same skill.
        Buff existingBuff = Buffs.Find(b => b.SkillName == buff.SkillName);
        int tempDuration = 0;

        Skill existingSkill = null;
        if (existingBuff == null && null != buff.StatusSkill && buff.StatusSkill.IsStatus == true)
        {
            existingBuff = Buffs.Find(b => (null != b.StatusSkill && b.StatusSkill.StatusEffects != StatusEffects.None && b.StatusSkill.StatusEffects == buff.StatusSkill.StatusEffects));

            if (existingBuff != null)
            {
                // existingSkill is only set on a status match whose skill is in Skills. A match by
                // name skips the strength comparison below.
                existingSkill = Skills.Find(s => s == existingBuff.StatusSkill);
            }
        }

        // If we find a active buff with the same stat effect we need to see if we are stronger
        if (existingBuff != null && stackDuration == false)
        {
            return false;
        }

        if (existingBuff != null)
        {
            Debug.LogWarning("Buff Exists : " + existingBuff.SkillName + " (" + buff.SkillName + ")");

            if (null != existingSkill && null != existingBuff.StatusSkill)
            {
                if (existingSkill is DirectDamageSkill && buff.StatusSkill is DirectDamageSkill)
                {
                    DirectDamageSkill existingDDSkill = existingSkill as DirectDamageSkill;
                    DirectDamageSkill newDDSkill = buff.StatusSkill as DirectDamageSkill;

                    Point existingBuffRange = existingDDSkill.GetDamageRange(existingBuff.StatusExecutor, existingBuff.StatusExecutor.TotalLevel);
                    Point newBuffRange = newDDSkill.GetDamageRange(this, TotalLevel);

                    // Only the maximum damage is compared. On a tie the old buff stays.
                    if (existingBuffRange.Y < newBuffRange.Y)
                    {
                        Debug.LogWarning("New Buff is Stonger : " + existingBuffRange + " vs " + newBuffRange);
                        tempDuration = existingBuff.Duration;
                        existingBuff.Cleanup(this);
                        Buffs.Remove(existingBuff);
                        existingBuff = null;
                    }
                }
            }

            if (existingBuff != null)
            {
                if (stackDuration == true)
                {
                    existingBuff.Duration += buff.Duration;
                }
            }
        }


        if (existingBuff == null)
        {
            Buffs.Add(buff);
            buff.Apply(this);
            // The replacement inherits the old buff's remaining turns. For example, 2 left plus a
            // new 3 gives 5.
            buff.Duration += tempDuration;
            
        }

        return true;
    }

    public bool HasBuff(Skill buffSkill)
    {
        // Matches by skill name only, not by status effects.
        return null != Buffs.Find(b => b.SkillName == buffSkill.Name);
    }

    /// <summary>
    /// Walks back the Previous chain to the first tier whose predecessor is known, or to the root.
    /// For example, in chain A, B, C with only A known, C returns B.
    /// </summary>
    public Skill GetTaughtSkill(Skill skill)
    {
        if (null != skill.Previous)
        {
            int index = Skills.IndexOf(skill.Previous);

            if (-1 == index)
            {
                return GetTaughtSkill(skill.Previous);
            }

            return skill;
        }

        return skill;
    }

    /// <summary>
    /// The level requirement is not checked here. Only known skills and listed requirements are.
    /// </summary>
    public bool CanTeachSkill(Skill skill)
    {
        if (Skills.Contains(skill))
        {
            return false;
        }

        // Assume level requirement is ok, since skill is all over it.
        foreach (Skill requirement in skill.Requirements)
        {
            if (false == Skills.Contains(requirement))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Teaches skill if it can be. Does nothing if skill exists.
    /// </summary>
    /// <param name="skill"></param>
    public void TeachSkill(Skill skill, bool broadcast)
    {
        if (CanTeachSkill(skill))
        {
            if (broadcast == true)
            {
                MessageLog.AddMessage(Name + " learned " + skill.Name);
            }

            // When the predecessor is missing, the lower tier is taught instead and the call
            // returns, so each call teaches at most one tier.
            if (null != skill.Previous)
            {
                int index = Skills.IndexOf(skill.Previous);

                if (index == -1)
                {
                    TeachSkill(skill.Previous, broadcast);
                    return;
                }

                // The upgrade replaces the old tier in place in both Skills and the favorites,
                // keeping list positions.
                Character crt = this as Character;
            	if (crt != null) {
                	// Don't forget the skill
                	int favIndex = crt.FavoriteSkills.Skills.IndexOf(Skills[index]);
					if (favIndex != -1) {
						crt.FavoriteSkills.Skills[favIndex] = skill;
					}
				}

                // Set the new skill where the old one was
                Skills[index] = skill;
            }
            else
            {
                Skills.Add(skill);
            }

            // The set of passive skills changed, so derived stats are recomputed.
            UpdateStats();
        }
    }

    public void UpdateTurn(BattleManager manager)
    {
        // Status flags are rebuilt every turn from buffs that are still running. Flags that no
        // buff re-applies this turn are cleared.
        StatusEffects = StatusEffects.None;

        if (Status == CreatureStatus.Alive)
        {
            foreach (Buff buff in Buffs)
            {
                buff.Update(manager, this);
            }

            // Expired buffs are removed after the loop, because removing inside the foreach would
            // throw.
            Buffs.RemoveAll(b => b.IsActive == false);

            foreach (Skill skill in Skills)
            {
                if (skill is PassiveSkill)
                {
                    PassiveSkill passive = skill as PassiveSkill;
                    passive.UpdateTurn(manager, this);
                }
            }
        }
        else
        {
            // Buffs on a creature that is not alive are all ended and cleared.
            foreach (Buff buff in Buffs)
            {
                buff.End(this);
            }

            Buffs.Clear();
        }

    }

    public System.Xml.Schema.XmlSchema GetSchema()
    {
        return null;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        Serialize.ReadObject(reader, typeof(Creature), this);
    }

    // Creature is created as a Monster or Character by the time we need these things

    public virtual void WriteXml(XmlWriter writer)
    {
        // Effects are cleared before saving, so they never reach the save data.
        Effects.Clear();

        Serialize.WriteObject(writer, typeof(Creature), this);
    }
}
