/*
 * Fades the renderer's material from transparent to opaque white, with alpha rising linearly
 * between StartTime and StartTime plus FadeTime seconds.
 */
using UnityEngine;

public class FadeIn : MonoBehaviour
{
    public float StartTime;
    public float FadeTime;

    private float m_time;

	void Start()
    {
        renderer.material.color = new Color(1f, 1f, 1f, 0f);
	}

	void Update()
    {
        m_time += Time.deltaTime;

        // For example, StartTime 1 and FadeTime 2 give alpha 0.5 at 2 seconds.
        float a = Mathf.Clamp01((m_time - StartTime) / FadeTime);
        renderer.material.color = new Color(1f, 1f, 1f, a);

        Debug.Log(a);
	}
}
