using UnityEngine;

public class Spawner : MonoBehaviour {

	public Transform ObjectToSpawn;

	public float SpawnDelay;
	public float SpawnRate = 1.0f;

	public int SpawnCount = 1;
	
	private float m_timer;

	void Start ()
	{
		m_timer = SpawnDelay;
	}
	
	void Update ()
	{
		if(SpawnCount > 0) {
			// Countdown spawn timer
			m_timer -= Time.deltaTime;
			if(m_timer <= 0.0f) {
				// Spawn an object, using our rotation and position
				SpawnCount--;
				Instantiate(ObjectToSpawn, transform.position, transform.rotation);
				
				// Restart timer
				if(SpawnCount > 0) {
					// Added rather than reset, so any overshoot past zero carries into the next
					// wait and spawns stay SpawnRate apart on average.
					m_timer += SpawnRate;
				}
			}
		}
	}
}
