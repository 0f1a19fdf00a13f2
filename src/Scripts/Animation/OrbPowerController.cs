using UnityEngine;

public class OrbPowerController : MonoBehaviour {
    /// <summary>
    /// Serialized field, editable in the Unity inspector.
    /// </summary>
    public float EmissionRate;
	
	// Update is called once per frame
	void Update () {
	
	}
}
