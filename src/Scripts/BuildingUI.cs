/*
 * Turns a building object into a click target that reports its Building to the nearest TownUI,
 * found by walking up from this transform through its parents. While that TownUI is enabled, it
 * sets a tooltip each frame over a screen rectangle derived from the object's position and scale.
 */
using UnityEngine;

public class BuildingUI : MonoBehaviour
{
    public Building Building;

    private TownUI m_townUI;

    public Rect ScreenRect;

    void Start()
    {
        // One of the parents will have the TownUI component
        Transform target = transform;
        do
        {
            m_townUI = target.GetComponent<TownUI>();
            target = target.parent;
        } while (m_townUI == null && target != null);

        // World x is mirrored around 1600 and z is offset by 1200, both divided by 10, then half
        // the scale is subtracted to centre the rect; e.g. x=600, scale x=20 gives (1000)/10 - 10
        // = 90.
        ScreenRect = new Rect(
            (-transform.position.x + 1600.0f) / 10.0f - transform.localScale.x * 0.5f,
            (transform.position.z + 1200.0f) / 10.0f - transform.localScale.z * 0.5f,
            transform.localScale.x,
            transform.localScale.z);
    }

    void OnMouseUpAsButton()
    {
        m_townUI.BuildingSelected(Building);
    }

    void Update()
    {
        if (m_townUI.enabled)
        {
            string tooltip = Building.Type.ToolTip;
            if (string.Empty == tooltip)
            {
                tooltip = Building.Type.Name;
            }
            ToolTipUI.SetToolTip(ScreenRect, tooltip);
        }
    }
}
