/*
 * Places a jammer that registers itself in the dungeon's Jammers list on start and removes itself
 * when destroyed. A click from within 0.4 units opens a yes/no prompt, and "Ok" logs a message and
 * destroys the jammer, which runs that removal. Only base data is saved.
 */
using UnityEngine;

public class MapJammer : AdventureDialog
{
    public int Range;

    protected void Start()
    {
        Dungeon.Instance.Jammers.Add(this);
        base.Start();
        Active = false;
    }

    protected override void Choice(string choice)
    {
        // Other answers leave Active as it was.
        if (choice == "Ok")
        {
            MessageLog.AddMessage("Disabled the Jammer", Color.yellow);
			DestroyObject(gameObject);
        }
    }

    protected override void OnDestroy()
    {
        Dungeon.Instance.Jammers.Remove(this);
        // The base call then unregisters the grid cell.
        base.OnDestroy();
    }

    public override void OnMouseUpAsButton()
    {
        if (!Active && TurnManager.CanInteract)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();

            Vector3 position = player.position;
            float distance = Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z));
            Debug.Log("Distance " + distance);
            if (distance < 0.4f)
            {
                TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
            }
            else
            {
                Debug.Log("Too far to act " + transform.position);
            }
        }
    }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
    }
}
