/*
 * Toggles a door between open and closed by moving its box collider's center height and swapping
 * the material on every child mesh. Start applies the stored IsOpen state, and a click from the
 * tile in front flips it and costs a turn. IsOpen is the only field saved.
 */
using UnityEngine;

public class Door : ClickableObject
{
	public Material ClosedMaterial;
	public Material OpenMaterial;
	public bool IsOpen;

	private void Start()
	{
        if (IsOpen)
        {
            OpenDoor();
        }
        else
        {
            CloseDoor();
        }
	}

	private void SetDoor(bool state)
	{
		IsOpen = state;
        if (IsOpen)
        {
            OpenDoor();
        }
        else
        {
            CloseDoor();
        }
	}

	private void OpenDoor()
	{
		BoxCollider bc = collider as BoxCollider;
		// Opening raises the collider center to height 0.8, keeping x and z; closing puts it back
		// at 0.
		bc.center = new Vector3(bc.center.x, 0.8f, bc.center.z);

		MeshRenderer[] mrs = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (var mr in mrs)
		{
			mr.material = OpenMaterial;
		}
	}

	private void CloseDoor()
	{
		BoxCollider bc = collider as BoxCollider;
		bc.center = new Vector3(bc.center.x, 0.0f, bc.center.z);

		MeshRenderer[] mrs = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (var mr in mrs)
		{
			mr.material = ClosedMaterial;
		}
	}

	private void OnMouseUpAsButton()
	{
		//If the player stands right in front of it, then trigger the door
        if (TurnManager.CanInteract)
        {
			Transform player = Dungeon.Instance.GetActivePlayer();

            // The point half a unit ahead of the player must lie within 0.1 of the door's ground
            // position, so the player has to face it from the adjacent spot.
            Vector3 position = player.position + player.forward * 0.5f;
            if (Vector3.Distance(position, new Vector3(transform.position.x, 0.0f, transform.position.z)) < 0.1f)
            {
                Debug.Log("Door Opened " + transform.position);
                SetDoor(!IsOpen);
				TurnManager.Instance.UserActed();
                MessageLog.AddMessage("Door " + (IsOpen ? "Opened" : "Closed"));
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
		IsOpen = reader.Read<bool>();
	}

	public override void WriteXml(System.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.Write(IsOpen);
	}
}
