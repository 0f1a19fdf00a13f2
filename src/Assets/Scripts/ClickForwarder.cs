/*
 * Passes a click on this object to the nearest InteractiveObject on it or on an ancestor, and does
 * nothing if there is none.
 */
using UnityEngine;

public class ClickForwarder : MonoBehaviour {
    void OnMouseUpAsButton() {
        InteractiveObject io = FindInteractiveParent(gameObject);
        if(null != io) {
            io.OnMouseUpAsButton();
        }
    }

    /// <summary>
    /// Checks the object itself first, then recurses upward one parent at a time.
    /// </summary>
    InteractiveObject FindInteractiveParent(GameObject go) {
        InteractiveObject io = go.GetComponent<InteractiveObject>();
        if(null != io) {
            return io;
        }
        if(null == go.transform.parent) {
            return null;
        }
        return FindInteractiveParent(go.transform.parent.gameObject);
    }
}
