using UnityEngine;

/// <summary>
/// Outputs some useful status information - for debugging.
/// </summary>
public class DebugUI : MonoBehaviour {

	// Whether it is available
	private bool Visible = false;
}
