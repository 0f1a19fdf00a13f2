/*
 * Runs a dialog at a pillar that trades required items for artifacts and advances the mission.
 * Entering the tile opens a one-button or yes/no dialog, and an "Ok" answer goes through only when
 * every required item is in the inventory. The items are then taken, fresh artifact copies are
 * shown as a reward, and the mission manager is told an artifact was found. Leaving the tile
 * re-arms the dialog, and both lists are saved and loaded in a fixed order.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArtifactPillar : AdventureDialog
{
    public List<Item> Artifacts;
    public List<Item> RequiredItems;
    public bool EndMission;

    protected void Start()
    {
        base.Start();
        enabled = false;
    }

    /// <summary>
    /// Matches by BaseName only; an empty RequiredItems list passes.
    /// </summary>
    private bool HasRequiredItems()
    {
        foreach (var item in RequiredItems)
        {
            if (null == Game.Inventory.Items.Find((i) => i.BaseName == item.BaseName))
            {
                return false;
            }
        }
        return true;
    }

    protected override void Choice(string choice)
    {
        if (choice == "Ok" && HasRequiredItems())
        {
            foreach (var item in RequiredItems)
            {
                // RemoveAll takes every inventory item sharing the base name, not just one copy.
                Game.Inventory.Items.RemoveAll((i) => i.BaseName == item.BaseName);
            }

            List<Item> newItems = new List<Item>();
            foreach (var item in Artifacts)
            {
                // Each reward is a new instance made from the stored artifact.
                newItems.Add(ItemGenerator.Instantiate(item));
            }

            if (newItems.Count > 0)
            {
                // With a reward to show, the mission update waits for the reward dialog's
                // callback; with none it happens at once.
                TurnManager.Instance.ShowReward("Treasure!", "You take the following from the pillar:", string.Empty, null, newItems, 0, false, () =>
                {
                    var mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
                    mm.FoundArtifact();
                    mm.ExitOnCompletion = EndMission;
                });
            }
            else
            {
                var mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
                mm.FoundArtifact();
                mm.ExitOnCompletion = EndMission;
            }
            
            DestroyObject(gameObject);
            Active = false;
        }
        else
        {
            Active = false;
        }
    }

    public override void OnPlayerEntered(GameObject player)
    {
        base.OnPlayerEnter(player);
        // A single option gets a one-button dialog; any other count gets yes/no.
        if (Options.Length == 1)
        {
            TurnManager.Instance.ShowDialog(Title, Text, Choice);
        }
        else
        {
            TurnManager.Instance.ShowDialogYesNo(Title, Text, Choice);
        }
    }

    public override void OnPlayerExited(GameObject player)
    {
        Active = true;
    }

    public override void ReadXml(System.Xml.XmlReader reader)
    {
        base.ReadXml(reader);
        List<string> deserializedItems = reader.Read<List<string>>();
        Artifacts = deserializedItems.ConvertAll<Item>((item) => ItemGenerator.DeserializeItem(item));

        deserializedItems = reader.Read<List<string>>();
        RequiredItems = deserializedItems.ConvertAll<Item>((item) => ItemGenerator.DeserializeItem(item));

    }

    public override void WriteXml(System.Xml.XmlWriter writer)
    {
        // Artifacts are written before RequiredItems, the same order ReadXml reads them.
        base.WriteXml(writer);
        List<string> serializedItems = Artifacts.ConvertAll<string>((item) => ItemGenerator.SerializeItem(item));
        writer.Write(serializedItems);
        serializedItems = RequiredItems.ConvertAll<string>((item) => ItemGenerator.SerializeItem(item));
        writer.Write(serializedItems);
    }
}
