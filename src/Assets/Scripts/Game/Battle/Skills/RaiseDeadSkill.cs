/*
 * Revives dead party members. CanExecute reports whether anyone in the relevant party is not
 * alive, and with an executor it also needs enough MP. CanTarget accepts only dead creatures.
 * Execute restores a share of max HP, re-enters each target into the battle, ends and strips its
 * buffs, and plays the optional effect.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaiseDeadSkill : Skill
{
	public int PercentHealed;

	public Transform Action;

	public override bool CanExecute(Creature executor)
	{
		if (executor == null)
		{
			// With no executor the party comes from the UI: in Adventure the last enabled
			// PlayerHud wins, and in World it is the selected party, if any.
			Party party = null;
			if (Game.CurrentMode == GameMode.Adventure)
			{
				foreach (Transform player in Dungeon.Instance.Players)
				{
					var hud = player.GetComponent<PlayerHud>();
					if (hud.enabled)
					{
						party = hud.Party;
					}
				}
			}
			else if (Game.CurrentMode == GameMode.World && WorldUI.Instance.SelectedParty != null)
			{
				party = WorldUI.Instance.SelectedParty.Party;
			}

			if (party != null)
			{
				return party.ActiveMembers.Any(c => c.Status != CreatureStatus.Alive);
			}
		}
		else
		{
			return base.CanExecute(executor) && executor.Party.ActiveMembers.Any(c => c.Status != CreatureStatus.Alive);
		}

		return false;
	}

	public override bool CanTarget(Creature target)
	{
		return target.Status == CreatureStatus.Dead;
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets, bool silent)
	{
		base.Execute(manager, skillLevel, executor, targets, silent);
		TutorialManager.SetState("CharacterRaised", true);

		foreach (var target in targets)
		{
			// Integer math: PercentHealed 25 and MaxHP 90 give 2250 / 100 = 22 HP.
			target.Stats.HP = this.PercentHealed * target.BaseStats.MaxHP / 100;
			MessageLog.AddMessage(GameUI.FormatCreatureName(target) + " returns from the dead");

			if (null != manager)
			{
				manager.AddCreatureToBattle(target, target is Character, 0);
			}

			foreach (var status in target.Buffs)
			{
				status.End(target);
			}

			// Clearing happens after the loop because removing from Buffs while enumerating it
			// would throw.
			target.Buffs.Clear();

			if (null != Action)
			{
				this.SpawnAction(manager, executor, this.Action, target);
			}
		}
	}
}
