/*
 * Asks whether to leave the dungeon at the exit tile, showing a yes/no dialog each time the player
 * steps off it. An "Ok" answer exits through the mission manager and removes the object; any other
 * answer sets Active to false.
 */
using UnityEngine;

public class DungeonExit : AdventureDialog
{
    protected void Start()
    {
        base.Start();
        enabled = false;
        Options = new string[2] { "Stay", "Leave" };
        Title = "Dungeon Exit";
        Text = "You have found the exit.\n\nDo you wish to leave?";
    }

    protected override void Choice(string choice)
    {
        if (choice == "Ok")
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
        TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
    }
}
