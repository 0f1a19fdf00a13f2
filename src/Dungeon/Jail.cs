/*
 * Resolves opening a jail cell into one of three outcomes after a yes/no prompt from within 1.1
 * units. An "Ok" answer may first record a rescue artifact. The cell is then either empty,
 * releases a group of monsters near it, or frees a random hero who joins the party or waits in the
 * first town. Every "Ok" costs a turn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Jail : AdventureDialog
{
    public bool IsArtifact;
    public bool IsEmpty;
    /// <summary>
    /// Applies only after the empty roll fails: with the defaults, about 0.75 × 0.667 ≈ 0.5 of
    /// cells hold monsters and 0.25 hold a hero.
    /// </summary>
    public float MonsterRate = 0.667f;
    public float EmptyRate = 0.25f;

    public string EmptyTitle = string.Empty;
    public string EmptyText = string.Empty;

    protected void Start()
    {
        base.Start();
        Active = false;
    }

    protected override void Choice(string choice)
    {
        if (choice == "Ok")
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            Party party = player.GetComponent<PartyComponent>().Party;

            var mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            // Only Rescue missions count IsArtifact cells toward the mission.
            if (mm.CurrentMission == MissionType.Rescue && IsArtifact)
            {
                mm.FoundArtifact();
            }

            // Unity destroys at the end of the frame, so the transform is still read below.
            DestroyObject(gameObject);

            if (IsEmpty || MyRandom.Value < EmptyRate)
            {
                TurnManager.Instance.ShowDialog(EmptyTitle, EmptyText, (a) => {});
            }
            else if (MyRandom.Value <= MonsterRate)
            {
                Vector3 position = transform.position;
                Debug.Log("SUMMON Position: " + position);

                int numMonsters = MyRandom.Range(2, 5);
                List<int> levels = new List<int>();
                int level = Dungeon.Instance.Level;
                // Example: dungeon level 4 gives a minimum of 2 and passes 6 as the upper bound;
                // level 1 clamps the minimum to 1.
                int minLevel = Mathf.Max(1, level - 2);
                int maxLevel = level + 1;
                for (int i = 0; i < numMonsters; i++)
                {
                    levels.Add(MyRandom.Range(minLevel, maxLevel + 1));
                }
                Debug.Log("SUMMON : " + levels.Count + " monsters");
                MessageLog.AddMessage("Monsters jump from the cell!", Color.red);
                // Turning the player's rotation 180 degrees makes the monsters face the player.
                Quaternion rotation = player.rotation * Quaternion.AngleAxis(180, Vector3.up);
                Dungeon.Instance.SpawnMonsterGroup(position, rotation, levels);
            }
            else
            {
                // Hero level is 1 plus the dungeon level plus a roll from Range(0, 3).
                Character newCharacter = Character.CreateRandomPlayer(1 + Dungeon.Instance.Level + MyRandom.Range(0, 3), ClassManager.Instance.RecruitableClasses);
                newCharacter.SetStartingEquipment();

                // A free slot exists when fewer members are active than the party holds; the hero
                // fills the first null slot.
                bool joinParty = party.NumActiveMembers < party.NumMembers;
                string description = "You have rescued " + newCharacter.Name + " the " + newCharacter.ClassName + " from their prison.\n\n" + (joinParty ? "Grateful for your help they have joined your party!" : "Grateful for your help they have joined your cause and will await you in town!");

                TurnManager.Instance.ShowDialog("A Hero Has Been Rescued!", description, (a) =>
                {
                    if (joinParty)
                    {
                        var empty = party.Members.IndexOf(null);
                        party.AddToParty(newCharacter, empty);
                    }
                    else
                    {
                        Game.World.Towns.First().AddHero(newCharacter);
                    }

                    // Placement and the recruit count happen only when the dialog is closed.
                    Game.HeroRecruited();
                });
            }

			TurnManager.Instance.UserActed();
        }

        Active = false;
    }

    public override void OnMouseUpAsButton()
    {
        if (!Active && TurnManager.CanInteract)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();

            Vector3 position = player.position;
            float distance = Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z));
            Debug.Log("Distance " + distance);
            if (distance < 1.1f)
            {
                TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
            }
            else
            {
                Debug.Log("Too far to act " + transform.position);
            }
        }
    }
}
