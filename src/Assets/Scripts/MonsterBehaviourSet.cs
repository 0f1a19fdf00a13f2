/*
 * Monster AI data. A MonsterBehaviour pairs a skill with a list of BehaviourConditions, and a
 * MonsterBehaviourSet gathers behaviours and can inherit more from a base set. ConditionsSatisfied
 * wraps the monster in a one-element self list and requires every condition to hold. For buff
 * skills it also requires SelectTarget to find a living target without the buff. Each condition
 * picks a group (self, allies or enemies) and passes if any member, or every member for the All
 * variants, meets an HP or MP threshold, a battle stage, death or party size.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class BehaviourCondition
{
    public BehaviourConditionTargets Who;
    public BehaviourConditionRequirement What;

    private int HpPercent(Creature c)
    {
        // Integer percent, truncated: 37 HP of 50 gives 74. A MaxHP of 0 throws
        // DivideByZeroException, and MaxMP does the same in MpPercent.
        return 100 * c.Stats.HP / c.Stats.MaxHP;
    }

    private int MpPercent(Creature c)
    {
        return 100 * c.Stats.MP / c.Stats.MaxMP;
    }

    /// <summary>
    /// Thresholds are upper bounds, so HealthHalf means at most 50 percent.
    /// </summary>
    private int ConditionPercent(BehaviourConditionRequirement cnd)
    {
        switch (cnd)
        {
            case BehaviourConditionRequirement.HealthFull:
            case BehaviourConditionRequirement.MagicFull:
                return 100;
            case BehaviourConditionRequirement.HealthThreeQuarters:
                return 75;
            case BehaviourConditionRequirement.HealthHalf:
            case BehaviourConditionRequirement.MagicHalf:
                return 50;
            case BehaviourConditionRequirement.HealthQuarter:
            case BehaviourConditionRequirement.MagicQuarter:
                return 25;
            case BehaviourConditionRequirement.HealthLow:
            case BehaviourConditionRequirement.MagicLow:
                return 10;
            default:
                return 0;
        }
    }

    private bool Satisfied(Creature c)
    {
        switch (What)
        {
            case BehaviourConditionRequirement.Always:
                return true;
            case BehaviourConditionRequirement.HealthFull:
            case BehaviourConditionRequirement.HealthThreeQuarters:
            case BehaviourConditionRequirement.HealthHalf:
            case BehaviourConditionRequirement.HealthQuarter:
            case BehaviourConditionRequirement.HealthLow:
            {
                int ourhp = HpPercent(c);
                int hp = ConditionPercent(What);
                // At 74 percent a creature meets HealthThreeQuarters (75) but not HealthHalf (50);
                // HealthFull holds whenever HP does not exceed MaxHP.
                return ourhp <= hp;
            }

            case BehaviourConditionRequirement.MagicFull:
            case BehaviourConditionRequirement.MagicHalf:
            case BehaviourConditionRequirement.MagicQuarter:
            case BehaviourConditionRequirement.MagicLow:
            {
                int ourmp = MpPercent(c);
                int mp = ConditionPercent(What);
                return ourmp <= mp;
            }

            case BehaviourConditionRequirement.BattleStage0:
            case BehaviourConditionRequirement.BattleStage1:
            case BehaviourConditionRequirement.BattleStage2:
            case BehaviourConditionRequirement.BattleStage3:
            {
                int stage = BattleManager.Instance.Stage;
                // The stage is the offset from BattleStage0, so the four stage members must stay
                // consecutive in the enum.
                int needStage = (int)What - (int)BehaviourConditionRequirement.BattleStage0;
                return (stage == needStage);
            }
            case BehaviourConditionRequirement.Dead:
            {
                // Any status other than Alive counts as dead.
                return c.Status != CreatureStatus.Alive;
            }
            case BehaviourConditionRequirement.PartyNotFull:
            {
                // True while fewer than four party members are alive.
                return c.Party.NumLivingMembers < 4;
            }
            default:
                // Unknown requirements are logged and treated as not met.
                Debug.LogWarning("Unknown condition " + What);
                break;
        }

        return false;
    }

    public bool Satisfied(List<Creature> self, List<Creature> allies, List<Creature> enemies)
    {
        IEnumerable<Creature> targets;
        bool all = false;

        switch (Who)
        {
            // An unrecognised Who value falls back to Self.
            default:
            case BehaviourConditionTargets.Self:
                targets = self;
                break;
            case BehaviourConditionTargets.Ally:
                targets = allies;
                break;
            case BehaviourConditionTargets.AllAllies:
                all = true;
                targets = allies;
                break;
            case BehaviourConditionTargets.Enemy:
                targets = enemies;
                break;
            case BehaviourConditionTargets.AllEnemies:
                all = true;
                targets = enemies;
                break;
        }
        
        int satisfiedCount = 0;
        foreach (Creature c in targets)
        {
            if (Satisfied(c))
            {
                ++satisfiedCount;
            }
        }

        // With an empty group, the All variants pass (0 equals 0) while the any-member variants
        // fail.
        if (all)
        {
            return satisfiedCount == targets.Count();
        }
        else
        {
            return satisfiedCount != 0;
        }
    }

    public override string ToString()
    {
        return string.Format("Condition ({0}, {1})", Who, What);
    }
}

[System.Serializable]
public class MonsterBehaviour : ScriptableObject
{
    public float Weight = 1.0f;
    public List<BehaviourCondition> Conditions;
    public Skill Skill;

    public bool ConditionsSatisfied(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        // Conditions take lists, so the single monster is wrapped in a one-element list.
        List<Creature> selfCreature = new List<Creature>();
        selfCreature.Add(self);
        Debug.Log("Condition Check " + this.name);
        bool ret = true;
        foreach (var c in Conditions)
        {
            bool conditionMet = c.Satisfied(selfCreature, allies, enemies);
            Debug.Log("Condition " + c.ToString() + " " + (conditionMet ? "Satisfied" : "Not Satisfied"));

            // Every condition is still evaluated and logged after one fails; an empty Conditions
            // list passes.
            ret = ret && conditionMet;
        }

        if (null != this.Skill && this.Skill is BuffSkill)
        {
            // A buff behaviour fails when no eligible target lacks the buff, which prevents
            // buffing twice.
            var targets = SelectTarget(self, allies, enemies);
            if (targets.Count == 0)
            {
                Debug.Log ("Condition Invalid : Double Buff");
                ret = false;
            }
        }
        return ret;
    }

    public List<Creature> SelectTarget(Creature self, List<Creature> allies, List<Creature> enemies)
    {
        List<Creature> alive = new List<Creature>();
        alive.Add(self);

        SkillTargetingMode mode;
        if (this.Skill != null)
        {
            // With no skill set, the behaviour is a plain attack and uses the monster's
            // AttackSkill targeting.
            mode = this.Skill.GetTargeting(self);
        }
        else
        {
            mode = self.AttackSkill.GetTargeting(self);
        }

        List<Creature> targets = new List<Creature>();

        // Exact Self, All and Enemy modes are matched first; otherwise the Friend flag picks
        // allies and anything else picks enemies, taking the whole side when the All flag is set
        // and one random member otherwise.
        if (mode == SkillTargetingMode.Self)
        {
            targets.Add(self);
        }
        else if (mode == SkillTargetingMode.All)
        {
            targets.AddRange(allies);
            targets.AddRange(enemies);
        }
        else if (mode == SkillTargetingMode.Enemy)
        {
            Creature target = BattleManager.SelectDefaultTarget(self, enemies);
            targets.Add(target);
        }
        else if (((mode & SkillTargetingMode.Friend) == SkillTargetingMode.Friend))
        {
            if ((mode & SkillTargetingMode.All) == SkillTargetingMode.All)
            {
                targets.AddRange(allies);
            }
            else
            {
                targets.Add(RandomEx.FromArray(allies));
            }
        }
        else
        {
            if ((mode & SkillTargetingMode.All) == SkillTargetingMode.All)
            {
                targets.AddRange(enemies);
            }
            else
            {
                targets.Add(RandomEx.FromArray(enemies));
            }
        }

        // Dead creatures are dropped from every mode except Self, so the list can end up empty.
        if (mode != SkillTargetingMode.Self)
        {
            targets.RemoveAll(t => t.Status != CreatureStatus.Alive);
        }

        if (this.Skill is BuffSkill)
        {
            // Creatures that already carry this buff are dropped; ConditionsSatisfied relies on
            // this to reject repeat buffs.
            targets.RemoveAll((t) => t.HasBuff(this.Skill));
        }

        string log = "Targeting : \n";
        foreach (Creature t in targets)
        {
            log += "\t" + t.ToString() + "\n";
        }

        return targets;
    }
}

public class MonsterBehaviourSet : ScriptableObject
{
    public MonsterBehaviourSet BaseBehaviour;
    public MonsterBehaviour DeathBehaviour;
    public List<MonsterBehaviour> Behaviours;

    public MonsterBehaviour OnDeath
    {
        get
        {
            // Uses this set's DeathBehaviour, else searches up the BaseBehaviour chain, and
            // returns null if no set has one.
            return DeathBehaviour ?? (BaseBehaviour != null ? BaseBehaviour.OnDeath : null);
        }
    }

    public IEnumerable<MonsterBehaviour> AllBehaviours
    {
        get
        {
            if (BaseBehaviour != null)
            {
                // Base behaviours come first, recursively, followed by this set's own, so a chain
                // of sets yields every level's behaviours.
                return BaseBehaviour.AllBehaviours.Concat(Behaviours);
            }
            return Behaviours;
        }
    }
}
