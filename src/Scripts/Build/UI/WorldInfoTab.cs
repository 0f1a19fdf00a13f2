/*
 * Shows the world object type's name and description with an animated icon, taking the type from
 * the parent TabbedWorldUI and the icon atlas from FlowController at Start.
 */
using UnityEngine;

public class WorldInfoTab : BuildingTab
{
    WorldObjectType         m_type;
    AnimatedTextureAtlas    m_iconAtlas;

    // Inspector properties
    public Rect IconRect;

    void Start()
    {
        TabbedWorldUI p = transform.parent.GetComponent<TabbedWorldUI>();
        m_type = p.WorldObjectType;
        m_iconAtlas = FlowController.Instance.WorldTextures;
    }

    #region UI callbacks

    void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title == string.Empty ? m_type.Name : Title, TextAlignment.Center);

        GUI.TextArea(TabRegion, m_type.Description);

        // Render icon
        WorldObject wobj = WorldObject;
        AnimatedTextureAtlas iconSet = m_iconAtlas;
        TextureAnimationEntry anim = iconSet.Animations[wobj.Type.IconAnimations[wobj.Icon]];
        // With X=3, Y=4, time 2.5 and FrameRate 0.5, floor(5) = 5 and (3+4+5) % 4 frames = 0;
        // adding the position offsets the animation phase of different objects.
        int i = (wobj.Position.X + wobj.Position.Y + (int)Mathf.Floor(Time.time / anim.FrameRate)) % anim.NumFrames;
        Rect r = iconSet.Entries[anim.Frames[i]].Rect;
        float scale = 2.0f;
        // Centred horizontally on IconRect.x with its bottom edge at IconRect.y, drawn at twice
        // the frame size.
        GameUI.DrawTextureScale(iconSet, anim.Frames[i], IconRect.x - (scale * r.width) / 2, IconRect.y - scale * r.height, scale);
    }

    #endregion
}
