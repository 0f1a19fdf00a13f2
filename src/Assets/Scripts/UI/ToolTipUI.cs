/*
 * Shows a delayed tooltip near the mouse for whichever registered area it hovers. During drawing,
 * other UI calls SetToolTip for each hoverable rectangle, and the one under the mouse becomes the
 * message and region of the single Instance. Update clears the message if nothing refreshed it
 * within 0.1 seconds, and OnGUI clears it once the mouse leaves the region. Text is drawn only
 * after the same message and region have held for longer than TimeLimit.
 */
using UnityEngine;

/// <summary>
/// A two-dimensional area that will display a pretty tooltip when the mouse is
/// stationary somewhere within it.
/// </summary>
public class ToolTipUI : MonoBehaviour
{
    public static ToolTipUI Instance;

    /// <summary>
    /// Last time SetToolTip refreshed the message; LastTime instead marks when the current message
    /// first appeared, for the display delay.
    /// </summary>
    private float m_messageTime;

    public float TimeLimit;
    public Rect ToolRegion;

    public string Message;
    public float LastTime;
    public Vector2 Offset;

    public bool BoxEnabled;
    public Color BoxColor;
    public int GUIDepth = -1;

    // If true, show the boundaries of each tooltip
    public bool DebugShowTips;

    public static void SetToolTip(Rect area, string msg)
    {
        Vector2 mouse = GameUI.MousePosition;
        
        if (area.Contains(mouse))
        {
            // The region is stored in game coordinates, so the incoming area is converted the same
            // way before comparing.
            bool same = Instance.Message == msg && Instance.ToolRegion == GameUI.ToGame(area);
            if (!same)
            {
                // reset because whatever was there before was different
                Instance.LastTime = Time.time;
            }

            Instance.ToolRegion = GameUI.ToGame(area);
            Instance.Message = msg;
            Instance.m_messageTime = Time.time;
        }

        if (Instance.DebugShowTips)
        {
            GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
            GUI.Box(area, string.Empty);
            GUI.color = Color.white;
        }
    }

    private void Awake()
    {
        // The first instance is kept and later copies destroy themselves, so the static calls all
        // reach one object.
        if (null != Instance)
            Destroy(gameObject);
        else
            Instance = this;
    }

    private void Update()
    {
        if (Time.time - m_messageTime > 0.1f)
            Message = string.Empty;
    }

    private void OnGUI()
    {
        GUI.depth = GUIDepth;

        if (Message == string.Empty)
            return;

        // if we aren't in the region, then we won't draw our highlighted text
        if (!ToolRegion.Contains(GameUI.MousePosition))
        {
            Message = string.Empty;
            return;
        }

        float elapsed = Time.time - LastTime;
        bool show = elapsed > TimeLimit;
        if (!show)
            return;

        GameUI.Setup();

        Vector2 size = GameUI.MeasureText(Message);

        // Each pass removes 240 width and adds a 14-unit line, never going below 240; for example
        // 600 becomes 360 then 240, with height raised by 28.
        while (size.x > 240)
        {
            size.x = Mathf.Max(240, size.x - 240);
            size.y += 14;
        }

        // The box is clamped so it stays inside a 320 by 240 area.
        float mX = Mathf.Clamp(GameUI.MousePosition.x + Offset.x, 0, 320 - size.x);
        float mY = Mathf.Clamp(GameUI.MousePosition.y + Offset.y, 0, 240 - size.y);

        if (BoxEnabled)
        {
            GUI.color = BoxColor;
            GUI.Box(new Rect(mX - 2, mY - 1, size.x + 4, size.y + 2), string.Empty);
            GUI.color = Color.white;
        }

        // Word wrap is enabled only for this label and then restored, so other labels keep their
        // own setting.
        var oldWrap = GUI.skin.label.wordWrap;
        GUI.skin.label.wordWrap = true;
        GameUI.Label(new Rect(mX, mY, size.x, size.y), Message);
        GUI.skin.label.wordWrap = oldWrap;


    }
}
