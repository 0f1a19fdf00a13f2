/*
 * Base asset for every skill, holding editor-set data such as cost, targeting, category and
 * message, plus the steps battle code runs around a use. A caller checks CanExecute and CanTarget,
 * then PreExecute deducts MP and Execute runs the effect. Subclasses override Execute and usually
 * call the base first so the templated message prints. SpawnAction places a visual BattleAction,
 * and SelectTargets turns a targeting mode into creatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class Skill : ScriptableObject
{
	public int Level = -1;

	public SkillCategory Category;

	public SkillResponse Response = SkillResponse.Flash;

	public string Description;

	public bool IsLearnable = false;

	public bool IsStatus = false;

	public StatusEffects StatusEffects;

	public Skill Previous = null;

	public List<Skill> Requirements;

	public int MpCost = 0;

	public SkillTargetingMode Targeting;

	public SkillType Type = SkillType.CombatAndAdventure;

	public bool Silent = false;

	public string Message;

	public int MessageDelay = -100;

	public Color MessageColor = Color.white;

	/// <summary>
	/// Defaults to the asset's object name, so renaming the asset renames the skill.
	/// </summary>
	public virtual string Name
	{
		get
		{
			return this.name;
		}
	}

	public virtual SkillTargetingMode GetTargeting(Creature executor)
	{
		return this.Targeting;
	}

	public virtual int GetMpCost(Creature executor)
	{
		var cost = this.MpCost;
		// The discount needs a Category flag other than the lowest bit and a known
		// PassiveMagicSkill whose name contains Magic Affinity; the reduction is at least 1 and
		// the result at least 1, so MpCost 10 at 25 percent gives 8 and MpCost 3 at 20 percent
		// gives 2.
		if (null != executor && (this.Category & (SkillCategory)~1) != 0)
		{
			var affinity = executor.Skills.Find(s => s.Name.Contains("Magic Affinity")) as PassiveMagicSkill;
			if (null != affinity)
			{
				var reduction = cost * affinity.MagicPercent / 100;
				reduction = Mathf.Max(1, reduction);
				cost = Mathf.Clamp(cost - reduction, 1, cost);
			}
		}

		return cost;
	}

	public virtual string GetFullDescription(Creature executor)
	{
		return this.Description;
	}

	public virtual string GetDescriptionSuffix(Creature executor)
	{
		return string.Empty;
	}

	/// <summary>
	/// A null executor is never blocked by MP; otherwise this uses the same GetMpCost that
	/// PreExecute later deducts.
	/// </summary>
	public virtual bool CanExecute(Creature executor)
	{
		if (null == executor)
		{
			return true;
		}

		return executor.Stats.MP >= this.GetMpCost(executor);
	}

	public virtual bool CanTarget(Creature target)
	{
		return target.Status == CreatureStatus.Alive;
	}

	public virtual void PreExecute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		if (null != executor)
		{
			executor.Stats.MP -= this.GetMpCost(executor);
		}
	}

	/// <summary>
	/// A {Character} placeholder without an executor blanks the whole message, which FormatMessage
	/// then skips; {Target} is replaced only when a target is given.
	/// </summary>
	protected string FormatMessageString(string msg, Creature executor, Creature target)
	{
		if (msg.Contains("{Character}"))
		{
			if (null != executor)
			{
				msg = msg.Replace("{Character}", GameUI.FormatCreatureName(executor));
			}
			else
			{
				msg = string.Empty;
			}
		}

		if (null != target)
		{
			msg = msg.Replace("{Target}", GameUI.FormatCreatureName(target));
		}

		return msg;
	}

	// Print a message about a skill execution, depending on Message
	private void FormatMessage(BattleManager manager, Creature executor, Creature target)
	{
		var msg = this.FormatMessageString(this.Message, executor, target);

		// We don't need to print a nonexisting message
		if (string.Empty != msg)
		{
			MessageLog.AddMessage(msg, this.MessageColor);
		}
	}

	// Print a message about a skill execution, including all targets
	// Will print one message per target (if there are any)
	public void SkillMessage(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		if (string.Empty == this.Message || null == this.Message)
		{
			return;
		}
		else
		{
			// A {Target} placeholder means one line per target, so an empty target list prints
			// nothing; otherwise one line prints with no target.
			var multiTarget = this.Message.Contains("{Target}");
			if (multiTarget)
			{
				foreach (var target in targets)
				{
					this.FormatMessage(manager, executor, target);
				}
			}
			else
			{
				this.FormatMessage(manager, executor, null);
			}
		}
	}

	public virtual void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		if (!silent)
		{
			// Some skills will print their own messages
			this.SkillMessage(manager, skillLevel, executor, targets);
		}
	}

	/// <summary>
	/// Runs only in Adventure mode. Screen and Character effects sit 0.3 units ahead of the active
	/// player at main camera height; Character effects add ScreenOffset and, with no manager, start
	/// at the player's position. Other targets use their object's first child, pulled 0.05 toward
	/// the camera, as ground effects.
	/// </summary>
	protected void SpawnAction(BattleManager manager, Creature executor, Transform effect, Creature target)
	{
		if (Game.CurrentMode != GameMode.Adventure)
		{
			return;
		}

		var battleAction = effect.GetComponent<BattleAction>();
		var targetAction = effect.GetComponent<BattleAction>().ActionTarget;

		var camera = Dungeon.Instance.GetActivePlayer();
		var forward = Vector3.zero;
		var rotation = camera.rotation;
		var instantiate = targetAction == BattleActionTarget.Screen || target is Character;

		if (targetAction == BattleActionTarget.Screen)
		{
			forward = camera.position + camera.forward * 0.3f;
			forward.y = UnityEngine.Camera.main.transform.position.y;
		}
		else if (target is Character)
		{
			forward = camera.position + camera.forward * 0.3f;
			if (manager == null)
			{
				forward = camera.position;
			}
			forward.y = UnityEngine.Camera.main.transform.position.y;
			forward.y += battleAction.ScreenOffset;
		}
		else
		{
			targetAction = BattleActionTarget.TargetGround;
			forward = target.Object.transform.GetChild(0).position;
			forward -= camera.forward * 0.05f;
		}

		var battleActionObject = Instantiate(effect) as Transform;

		switch (targetAction)
		{
			default:
				break;
			case BattleActionTarget.TargetGround:
			case BattleActionTarget.TargetGroundOnly:
				forward.y = 0;
				break;
		}

		// Screen and Character effects take the computed position outright; others keep the
		// prefab's own position as an offset and add the target point to it.
		if (instantiate)
		{
			battleActionObject.position = forward;
		}
		else
		{
			battleActionObject.position += forward;
		}

		battleActionObject.rotation = rotation;

		var spawnedSkillAction = battleActionObject.gameObject.GetComponent<BattleAction>();

		if (null == spawnedSkillAction)
		{
			Debug.LogError("Battle: Invalid Action " + this.ToString());
		}
		else
		{
			spawnedSkillAction.Manager = manager;
			var targets = new List<Creature>();
			targets.Add(target);
			spawnedSkillAction.Initialize(executor, targets);

			if (null != manager)
			{
				manager.AddAction(spawnedSkillAction.gameObject);
			}
		}
	}

	/// <summary>
	/// Self and Friend both resolve to the executor. All is tested before Random, so a mode with
	/// both acts as All, keeping creatures whose party differs from the executor's under Enemy and
	/// matches it otherwise. Random adds one creature picked by FromArray, and anything else uses
	/// the manager's default target.
	/// </summary>
	protected List<Creature> SelectTargets(BattleManager manager, Creature executor, SkillTargetingMode targeting, List<Creature> allTargets)
	{
		var targets = new List<Creature>();

		if (targeting == SkillTargetingMode.Self || targeting == SkillTargetingMode.Friend)
		{
			targets.Add(executor);
		}
		else if ((targeting & SkillTargetingMode.All) == SkillTargetingMode.All)
		{
			foreach (var target in allTargets)
			{
				if ((targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy)
				{
					if (executor.Party != target.Party)
					{
						targets.Add(target);
					}
				}
				else
				{
					if (executor.Party == target.Party)
					{
						targets.Add(target);
					}
				}
			}
		}
		else if ((targeting & SkillTargetingMode.Random) == SkillTargetingMode.Random)
		{
			if ((targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy)
			{
				var enemy = allTargets.Where(c => c.Party != executor.Party);
				targets.Add(enemy.FromArray());
			}
			else
			{
				targets.Add(executor.Party.LivingMembers.FromArray());
			}
		}
		else
		{
			targets.Add(manager.SelectDefaultTarget(executor));
		}

		return targets;
	}

	public virtual void HandlePostAttack(BattleManager manager, Creature target, Creature attacker, AttackResult result)
	{

	}

	/// <summary>
	/// Loaded on first call and cached, so every caller shares the same array.
	/// </summary>
	private static Skill[] s_skills = null;
	public static Skill[] GetSkills()
	{
		if (null == s_skills)
		{
			var skills = Array.ConvertAll(Resources.LoadAll("Skills", typeof(Skill)), o => (Skill)o);
			s_skills = skills;
		}

		return s_skills;
	}

	private static Skill[] s_traits = null;
	public static Skill[] GetTraits()
	{
		if (null == s_traits)
		{
			var skills = Array.ConvertAll(Resources.LoadAll("Skills/Traits", typeof(Skill)), o => (Skill)o);
			s_traits = skills;
		}

		return s_traits;
	}
}
