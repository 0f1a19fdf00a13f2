/*
 * Spawns NumClouds random cloud prefabs as children of this object, then each frame slides them
 * toward negative x, each at its own speed. Start fills m_clouds and m_velocity together, so index
 * i in one list always belongs to index i in the other. A cloud that passes x = -1920 is moved
 * back to the right with a new height, depth and speed, so the same instances are reused
 * endlessly.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloudAnimator : MonoBehaviour
{
    public Transform[] CloudTypes;
    public int NumClouds = 5;
    public Vector2 CloudRange;
    public Vector2 SpeedRange;

    List<Transform> m_clouds;
    /// <summary>
    /// Per-cloud speed in units per second, parallel to m_clouds.
    /// </summary>
    List<float> m_velocity;

    void Start()
    {
        m_clouds = new List<Transform>();
        m_velocity = new List<float>();
        for (int i = 0; i < NumClouds; ++i)
        {
            var cloud = RandomEx.FromArray(CloudTypes);

            var instance = UnityEngine.Object.Instantiate(cloud, 
                                                          new Vector3( MyRandom.Range( -3200f, 3200f ),
                                                                       MyRandom.Range( -50, -100), 
                                                                       MyRandom.Range( CloudRange.x, CloudRange.y)  ),
                                                          Quaternion.identity) as Transform;

            instance.parent = this.transform;

            m_clouds.Add(instance);
            m_velocity.Add(MyRandom.Range(SpeedRange.x, SpeedRange.y));
        }
    }
	// Update is called once per frame
	void Update () 
	{
        for (int i = 0; i < m_clouds.Count; ++i)
        {
            // Scaling by deltaTime keeps the speed independent of frame rate; e.g. a speed of 100
            // over a 0.02 s frame moves the cloud 2 units.
            m_clouds[i].position -= new Vector3(m_velocity[i] * Time.deltaTime, 0, 0);

            if (m_clouds[i].position.x < -1920)
            {
                m_clouds[i].position = new Vector3( MyRandom.Range( 3200f, 1600f ), 
                                                    MyRandom.Range( -60, -120),
                                                    MyRandom.Range( CloudRange.x, CloudRange.y ) );

                m_velocity[i] = MyRandom.Range(SpeedRange.x, SpeedRange.y);
            }
        }
    }
}
