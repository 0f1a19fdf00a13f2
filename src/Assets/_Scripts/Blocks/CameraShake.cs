/*
 * Bobs the object vertically while a shake is active. For Duration seconds after ShakeCamera sets
 * StartTime, Update adds Magnitude times the sine rounded to -1, 0 or 1 each frame.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour {
	
	public float Magnitude;
	public float Frequency;
	public float Duration;
	/// <summary>
	/// A MinValue start makes elapsed huge, so no shake runs before ShakeCamera is called.
	/// </summary>
	public float StartTime = float.MinValue;
	
	void Start ()
	{
		StartTime = float.MinValue;
	}

	public void ShakeCamera (float duration)
	{
		Duration = duration;
		StartTime = Time.time;
	}
	public void ShakeCamera (float magnitude, float frequency, float duration)
	{
		Magnitude = magnitude;
		Frequency = frequency;
		Duration = duration;
		StartTime = Time.time;
	}
	
	void Update ()
	{
		float elapsed = Time.time - StartTime;
		if (elapsed < Duration) {
			Vector3 offset = new Vector3(0, Mathf.Round(Mathf.Sin (Frequency * Time.time)) * Magnitude, 0);
			transform.position += offset;
		} else {
			Duration = 0.0f;
		}
	}
}
