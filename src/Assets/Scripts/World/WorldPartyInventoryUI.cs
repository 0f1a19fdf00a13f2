/*
 * Shows a party's inventory on the world map. Start selects and activates the first active member,
 * and OnGUI draws one profile per member in two columns. Clicking the member who is already
 * active, or the Ok button, reports "Ok" through OnDone, deactivates every living member and
 * destroys the game object. Clicking another member moves the inventory selection to that member.
 */
using System.Linq;
using UnityEngine;

public class WorldPartyInventoryUI : MonoBehaviour
{
	public delegate void DoneCallback(string result);
	public DoneCallback OnDone;

	public WorldParty Party;

	private PlayerInventoryHud m_inventory;

	void Start()
	{
		m_inventory = GetComponent<PlayerInventoryHud>();

		// The cast assumes the first active member is a Character.
		m_inventory.SelectedCharacter = (Character)Party.Party.ActiveMembers.First();
		m_inventory.SelectedCharacter.Active = true;

		m_inventory.enabled = true;
	}

	public string[] Options 
	{ 
		get; 
		set; 
	}

	void OnGUI()
	{
		GameUI.Setup();

		Party party = Party.Party;

		for (int i = 0; i < party.Members.Count; ++i)
		{
			Character character = party.Members[i] as Character;

			// Two profiles per row; for example, i = 3 goes in row 1, right column, shifted by 320
			// minus the profile width.
			int j = i / 2;

			if (GameUI.DrawBattleProfile(character, (i % 2) * (320 - GameUI.BattleProfileWidth), GameUI.BattleProfileHeight * j, character != null, false))
			{
				if (character.Active)
				{
					if (OnDone != null)
					{
						OnDone("Ok");
					}

					foreach (Creature member in party.LivingMembers)
					{
						member.Active = false;
					}

					Destroy(gameObject);
				}
				else
				{
					// Only one member stays active, so the others are cleared before the new
					// selection.
					foreach (Creature member in party.LivingMembers)
					{
						member.Active = false;
					}

					//HACK
					m_inventory.SelectedCharacter = character;
					character.Active = true;
				}
			}
		}

		if (GameUI.Button(320 - GameUI.ButtonSpacing - GameUI.ButtonWidth - GameUI.BattleProfileWidth, 0, GameUI.OkButton))
		{
			if (OnDone != null)
			{
				OnDone("Ok");
			}

			foreach (Creature member in party.LivingMembers)
			{
				member.Active = false;
			}

			Destroy(gameObject);
		}
	}
}
