/*
 * Offers a Stay or Leave dialog at the entrance. Choosing Leave exits through the mission manager
 * and removes the object, any other answer closes the dialog, and stepping off the tile sets
 * Active again.
 */
using UnityEngine;

public class DungeonEntrance : AdventureDialog
{
    protected void Start()
    {
        base.Start();
        enabled = false;
        Options = new string[2] { "Stay", "Leave" };
        Title = "Dungeon Entrance";
        Text = "Do you wish to leave?";
    }

    protected override void Choice(string choice)
    {
        if (choice == "Leave")
        {
            MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            mm.ExitDungeon();

            Destroy(gameObject);
        }
        else
        {
            Active = false;
        }
    }


    public override void OnPlayerExited(GameObject player)
    {
        Active = true;
    }
}
