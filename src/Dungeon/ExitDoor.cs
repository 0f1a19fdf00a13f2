/*
 * Turns a door into a way out of the dungeon: a click while facing it from the adjacent spot opens
 * a yes/no prompt, and "Ok" tells the mission manager to leave. The door's rotation is saved after
 * the base data.
 */
using UnityEngine;

public class ExitDoor : InteractiveObject
{
    protected void Start()
    {
        base.Start();
        Active = false;
        // Runs after base.Start has set enabled to false, so the component ends up enabled.
        enabled = true;
    }

    protected virtual void Choice(string choice)
    {
        if (choice == "Ok")
        {
            MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            mm.ExitDungeon();
        }

        Active = false;
    }

    public override void OnMouseUpAsButton()
    {
        // Clicks are ignored while Active is set.
        if (!Active && TurnManager.CanInteract)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();

            Vector3 position = player.position + player.forward * 0.5f;
            if (Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z)) < 0.1f)
            {
                TurnManager.Instance.ShowDialogYesNo("Dungeon Entrance", "Do you wish to leave?", Choice);
            }
            else
            {
                Debug.Log("Door too far to open " + transform.position);
            }
        }
    }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);
        transform.rotation = reader.Read<Quaternion>();
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(transform.rotation);
    }
}
