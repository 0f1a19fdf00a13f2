/*
 * Wobbles an object's local position around its starting point by adding, on each axis, two sine
 * waves that each have their own magnitude, rate and phase.
 */
using UnityEngine;

public class Bounce : MonoBehaviour {
	public Vector3 Magnitude;
	public Vector3 Magnitude2;
	public Vector3 Velocity;
	public Vector3 Rate;
	public Vector3 Rate2;
	public float Phase;
	public float Phase2;

	private Vector3 InitialPosition;
	
	private float m_noise;
	
	void Start () {
		InitialPosition = transform.localPosition;
		// Random time offset so copies with identical settings don't move in step.
		m_noise = MyRandom.Value * 10.0f;
	}

	void Update () {
		Vector3 diff = new Vector3(
			Mathf.Sin(m_noise + Time.time * Rate.x + Phase),
			Mathf.Sin(m_noise + Time.time * Rate.y + Phase),
			Mathf.Sin(m_noise + Time.time * Rate.z + Phase)
			);
		Vector3 diff2 = new Vector3(
			Mathf.Sin(m_noise + Time.time * Rate2.x + Phase2),
			Mathf.Sin(m_noise + Time.time * Rate2.y + Phase2),
			Mathf.Sin(m_noise + Time.time * Rate2.z + Phase2)
			);

		// Example: Magnitude.y 0.5, Rate.y 2 and Magnitude2.y 0 make y swing ±0.5 around the
		// start.
		Vector3 diffComp = new Vector3(
			Magnitude.x * diff.x + Magnitude2.x * diff2.x,
			Magnitude.y * diff.y + Magnitude2.y * diff2.y,
			Magnitude.z * diff.z + Magnitude2.z * diff2.z
			);

		transform.localPosition = InitialPosition + diffComp;
	}
}
