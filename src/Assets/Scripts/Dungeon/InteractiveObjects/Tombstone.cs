/*
 * Runs a grave marker holding fallen characters. Start builds the dialog text listing their names,
 * and entering the tile shows that dialog. Any choice heals every listed character, hands them to
 * the first town's DisassembleParty and destroys the marker. The character list is saved after the
 * base dialog fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;

public class Tombstone : AdventureDialog
{
	public List<Character> Characters;

	protected void Start()
	{
		base.Start();
		enabled = false;

        Text = "You have located your fallen comrades:\n";
        foreach (var character in Characters)
        {
            Text += character.Name + "\n";
        }

		Text += "\n\nThey are returned to town.\n";
	}

	protected override void Choice(string choice)
	{
		// Every choice gets the same result, because the choice string is never checked.
		foreach (Creature c in Characters)
		{
			c.Heal();
		}
		Game.World.Towns.First().DisassembleParty(Characters.Cast<Creature>());
		UnityEngine.Object.DestroyObject(gameObject);
		Active = false;
	}

	public override bool Interact(GameObject player)
	{
		return base.Interact(player);
	}

	public override void OnPlayerEntered(GameObject player)
	{
		TurnManager.Instance.ShowDialog(Title, Text, Choice);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		reader.MoveToContent();
		Characters = reader.Read<List<Character>>();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(Characters);
	}
}
