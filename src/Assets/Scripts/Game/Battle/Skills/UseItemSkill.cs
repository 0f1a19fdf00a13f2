/*
 * Presents a UsableItem as a skill by borrowing the item's name, targeting, type and target check,
 * then runs the item's own skill at the item's SkillLevel with no executor and messages on.
 */
using System.Collections.Generic;
using UnityEngine;

public class UseItemSkill : Skill
{
	private UsableItem m_item;

	public UsableItem Item
	{
		set
		{
			m_item = value;
			this.Type = m_item.Skill.Type;
			this.Targeting = m_item.Skill.Targeting;
		}

		get
		{
			return m_item;
		}
	}

	public override string Name
	{
		get
		{
			return m_item.Name;
		}
	}

	public override bool CanTarget(Creature target)
	{
		return m_item.Skill.CanTarget(target);
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		this.Item.Skill.Execute(manager, this.Item.SkillLevel, null, targets, false);
	}
}
