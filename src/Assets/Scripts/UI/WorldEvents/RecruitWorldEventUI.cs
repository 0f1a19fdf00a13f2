/*
 * Event dialog for hiring the heroes that WorldEventType.CreateEvent puts into Heroes. Start
 * prices the recruit choices when stats are hidden. ChoiceMade either opens a recruit dialog for
 * the first hero or, for volunteer choices, places every generated hero in the first town
 * directly.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class RecruitWorldEventUI : WorldEventUI {
    /// <summary>
    /// Filled by WorldEventType.CreateEvent after the dialog is shown. Start's pricing and the
    /// recruit path read Heroes[0], so that entry must exist.
    /// </summary>
    public List<Character> Heroes;

    public RecruitWorldEventUI() {
    }

    protected override void Start() {
        base.Start();
        RecruitWorldEventType re = EventType as RecruitWorldEventType;

        // RecruitChoices is indexed in step with m_choices.
        for (int i = 0; i < m_choices.Count; ++i) {
            if (re.RecruitChoices[i].Recruit) {
                if (re.StatsHidden == true) {
                    // Example: CostAdjustment 0 and TotalLevel 3 give 1500. Variance 0.1 with a
                    // random value of 0.75 adds 1500 * 0.05 = 75, and the integer divide and
                    // multiply by 10 round 1575 down to 1570.
                    float cost = Mathf.Max(1, re.CostAdjustment + Heroes[0].TotalLevel) * 500;
                    cost += cost * (MyRandom.Value * re.CostVariance * 2 - re.CostVariance);
                    int roundedCost = (int)cost;
                    roundedCost /= 10;
                    roundedCost *= 10;
                    m_choices[i].Cost.Gold = roundedCost;
                }
            }
        }
    }

    protected override void ChoiceMade(WorldEventChoice choice) {
        base.ChoiceMade(choice);
        RecruitWorldEventType re = EventType as RecruitWorldEventType;
        int choiceIndex = System.Array.IndexOf(EventType.Choices, choice);
        RecruitEventChoice recruiteChoice = re.RecruitChoices[choiceIndex];

        ApplyChoice(choice);

        if (recruiteChoice.Recruit) {
            PlayerRecruitUI recruitDialog = UIManager.ShowDialog(re.RecruitUI) as PlayerRecruitUI;

            recruitDialog.BaseCharacter = Heroes[0];
            recruitDialog.PreventClassChange = Heroes[0].Class != ClassManager.Instance.BlankClass;

            // Volunteers are free. Hidden-stat recruits get 0 here because their price was set on
            // the choice in Start. Otherwise the price has no variance, for example 1500 gold at
            // total level 3.
            int cost = recruiteChoice.Volunteer || re.StatsHidden ? 0 : Mathf.Max(1, re.CostAdjustment + Heroes[0].TotalLevel) * 500;
            recruitDialog.Cost = new TownResources() { Gold = cost };

            recruitDialog.CanRefuse = true;
            // Runs when the recruit dialog finishes: it deducts the cost, equips the hero, adds
            // the hero to the first town and notifies Game.
            recruitDialog.OnDone = delegate () {
                Game.World.Resources -= recruitDialog.Cost;

                recruitDialog.SelectedCharacter.SetStartingEquipment();

                var firstTown = Game.World.Towns.First();
                firstTown.AddHero(recruitDialog.SelectedCharacter);
                Game.HeroRecruited();
            };

            // The event dialog closes at once, and the recruit dialog's callback does the hiring.
            Destroy(gameObject);
        } else if (recruiteChoice.Volunteer) {
            // auto-hire

            var firstTown = Game.World.Towns.First();
            // Each hero fills the first null slot in the first town's hero list or is appended to
            // it; the list is written directly, without AddHero or Game.HeroRecruited.
            foreach (Character hero in Heroes) {
                hero.SetStartingEquipment();

                int idx = firstTown.Heroes.IndexOf(null);
                if (idx != -1) {
                    firstTown.Heroes[idx] = hero;
                } else {
                    firstTown.Heroes.Add(hero);
                }
            }
        }
    }
    protected override void ApplyChoice(WorldEventChoice choice) {
        base.ApplyChoice(choice);
    }
}
