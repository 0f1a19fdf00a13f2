/*
 * Draws a full-screen white texture tinted from StartColor to EndColor between FadeStart and
 * FadeEnd seconds after Start, then destroys its object once Death seconds pass, if Death is
 * positive.
 */
using UnityEngine;

public class WhiteScreen : MonoBehaviour {

    public float FadeStart;
    public float FadeEnd;

    public float Death;

    public Color StartColor;
    public Color EndColor;

    float m_time;

	// Use this for initialization
	void Start () {
        m_time = 0;
	}
	
	// Update is called once per frame
	void Update () {
        // Count
        m_time += Time.deltaTime;

        if (Death > 0 && m_time > Death)
        {
            Destroy(gameObject);
        }
	}
    void OnGUI()
    {
        GameUI.Setup();
        // int.MinValue puts this above every other IMGUI layer.
        GUI.depth = int.MinValue;

        if (m_time < FadeStart)
            return;

        // Example: FadeStart 1 and FadeEnd 3 at m_time 2 give t = 0.5; after 3 seconds t stays at
        // 1.
        float t = Mathf.Clamp01((m_time - FadeStart) / (FadeEnd - FadeStart));
        GUI.color = Color.Lerp(StartColor, EndColor, t);
        GUI.DrawTexture(new Rect(0, 0, GameUI.ScreenWidth, GameUI.ScreenHeight), GameUI.White);
    }
}
