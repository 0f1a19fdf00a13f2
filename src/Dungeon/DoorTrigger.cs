using UnityEngine;

public class DoorTrigger : MonoBehaviour
{
	private void OnMouseUpAsButton()
	{
		//Send the trigger message to every parent
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			t.SendMessage("TriggerDoor", SendMessageOptions.DontRequireReceiver);
		}
	}
}
