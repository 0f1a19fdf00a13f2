using UnityEngine;

// The party (heroes or a monster group) that a player or monster object in the dungeon carries
public class PartyComponent : MonoBehaviour
{
	public Party Party;
}
