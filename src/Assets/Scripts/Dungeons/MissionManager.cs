/*
 * Tracks the current dungeon mission and whether it is done. Clear and boss missions are checked
 * in EndTurn; find and rescue missions are checked when FoundArtifact is called. The first
 * completion adjusts the world's Idle value and each active party member's mission count. It then
 * either grants level-scaled XP and fame through a reward dialog or, for the final boss, records a
 * saved fragment and saves universe data. Setting CurrentMission resets the done flag.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;

[RequireComponent(typeof(TurnManager))]
public class MissionManager : MonoBehaviour
{
    public MissionType m_CurrentMission;
    public bool ExitOnCompletion = false;
    public bool m_missionComplete = false;

    private Dungeon m_dungeon;

    public MissionType CurrentMission
    {
        get { return m_CurrentMission; }
        set
        {
            m_CurrentMission = value;
            m_missionComplete = false;
        }
    }

    private void Awake()
    {
        // Throws unless the scene has an object named "Dungeon" carrying a Dungeon component.
        m_dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
    }
	
    private void EndTurn()
    {
        switch (CurrentMission)
        {
			case MissionType.ClearMini:
            case MissionType.Clear:
                {
                    // Clear missions complete once no monsters remain but do not end the adventure
                    // here, so the party can still leave.
                    if (m_dungeon.GetMonsterCount() == 0)
                    {
                        CompleteMission();
                    }
                    break;
                }

            case MissionType.FinalBoss:
            case MissionType.KillCreature:
                {
                    // Boss missions watch only the monster container of the last floor. When it is
                    // empty, and on every later turn, the adventure ends.
                    if (m_dungeon.GetMonsters(m_dungeon.NumFloors - 1).childCount == 0)
                    {
                        CompleteMission();
                    }

                    if (m_missionComplete)
                    {
                        TurnManager.Instance.EndAdventure(AdventureResult.Completed);
                    }

                    break;
                }
        }
    }

    private void CompleteMission()
    {
        // Runs once per mission; later calls do nothing until CurrentMission is set again.
        if (!m_missionComplete)
        {
			// Full missions give base 100 XP and fame at four times XP; ClearMini gives 25 and one
			// times.
			int redemption = 4;
			int xpBase = 100;
			
			if(CurrentMission == MissionType.ClearMini)
			{
				redemption = 1;
				xpBase = 25;
				
				// Lowers Idle by at most 10 without going below zero: 25 becomes 15, and 4 becomes
				// 0.
				WorldDB.AdjustValue("Idle", Mathf.Max(-10, -WorldDB.GetValue("Idle")));
			}
			else
			{
				WorldDB.SetValue("Idle", 0);
			}
			
			foreach(Transform t in Dungeon.Instance.Players)
			{
				PartyComponent p = t.GetComponent<PartyComponent>();
				foreach(Character c in p.Party.ActiveMembers)
				{
					c.Info.AdjustValue("MissionsCompleted", 1);
				}
			}
			
            m_missionComplete = true;
            int xp = 0;

            if (CurrentMission != MissionType.FinalBoss)
            {
                // XP scales with the square of the dungeon level, at least 1: level 3 gives 100 ×
                // 9 = 900 before wizard power and difficulty adjust it. Fame is then the adjusted
                // XP times the redemption factor.
                int xpLevel = Mathf.Max(1, m_dungeon.Level);
                xp = xpBase * (xpLevel * xpLevel);
                xp = Game.CurrentWizard.ApplyPower(xp);
                xp = Game.Difficulty.AdjustXp(xp);
				
				string message = "Congratulations, word of your deeds will spread!";
				
				if(!ExitOnCompletion)
					message+= "\n\nHead to the exit when ready.";

                // The dialog callback ends the adventure only when ExitOnCompletion is set, and
                // clears it first so it ends once.
                TurnManager.Instance.ShowReward("Mission Complete!", string.Empty, message, null, null, xp, true,
                    () => {
                        if (ExitOnCompletion)
                        {
                            ExitOnCompletion = false;
                            TurnManager.Instance.EndAdventure(AdventureResult.Completed);
                        }
						});
				
				Game.AddFame(xp*redemption);
            }
            else
            {
                // The final boss gives no XP or fame, and xp stays 0 in the logged event.
                // Fragments are counted overall and per world size.
                Game.AdjustWizardStat("FragmentsSaved", 1);
                Game.AdjustWizardStat("FragmentsSaved" + Game.World.GenerationSettings.WorldSize.ToString(), 1);
				
                FlowController.Instance.SaveUniverseData();
            }

            GoogleAnalytics.LogEvent("questComplete", CurrentMission.ToString()+"_"+xp);
    		QuestManager.MissionComplete(m_dungeon.WorldPosition);

            Game.QuestComplete();
        }
    }

    public void ExitDungeon()
    {
        // Leaving after completion still reports Completed rather than a plain exit.
        TurnManager.Instance.EndAdventure(m_missionComplete ? AdventureResult.Completed : AdventureResult.PartyExited);
    }

    public void FoundArtifact()
    {
        if (CurrentMission == MissionType.FindArtifact
            || CurrentMission == MissionType.Rescue)
            CompleteMission();
    }

    public string GetMissionText()
    {
        if(m_missionComplete)
            return "Mission Completed";

        // ClearMini has no text of its own and falls through to the empty string.
        if (CurrentMission == MissionType.FindArtifact)
            return string.Format("Find the Artifact");
        else if (CurrentMission == MissionType.Clear)
            return string.Format("{0} Monsters Left", Dungeon.Instance.GetMonsterCount());
        else if (CurrentMission == MissionType.KillCreature
            || CurrentMission == MissionType.FinalBoss)
            return string.Format("Find and Kill the Boss");
        else if (CurrentMission == MissionType.Rescue)
            return string.Format("Find and Rescue the Target");
        else 
            return string.Empty;
    }
	
	public static string GetMissionGoal(MissionType type)
	{
		switch(type)
		{
            case MissionType.Clear:
                return "Destroy all monsters";

            case MissionType.FinalBoss:
            case MissionType.KillCreature:
                return "Destroy the evil";

            case MissionType.FindArtifact:
                return "Find the artifact";

            case MissionType.Rescue:
                return "Rescue operation";

			// ClearMini lands here too, so it has no goal text.
			default:
				return string.Empty;
		}
		
	}
}
