/*
 * Hands the player one stored item from a pillar. A click from within 0.4 units, roughly the
 * pillar's own spot, opens a one-button dialog. Any answer records a found artifact and treasure,
 * shows the item as a reward and destroys the pillar. The item is saved as a string after the base
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPillar : AdventureDialog
{
    public Item Item;

    protected void Start()
    {
        base.Start();
        // Starts with Active false so clicks are accepted.
        Active = false;
    }

    protected override void Choice(string choice)
    {
        var mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        mm.FoundArtifact();

        List<Item> items = new List<Item>();
        // Unlike ArtifactPillar, the stored item itself is given, not a new instance.
        items.Add(this.Item);
        TurnManager.Instance.ShowReward("Treasure!", null, items, 0, false);

        Game.TreasureFound();
        DestroyObject(gameObject);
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
                TurnManager.Instance.ShowDialog(Title, Text, Choice);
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
        string item = reader.Read<string>();
        this.Item = ItemGenerator.DeserializeItem(item);
    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(ItemGenerator.SerializeItem(this.Item));
    }
}
