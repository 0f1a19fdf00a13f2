/*
 * Moves the camera in a circle around Target every frame while looking at it, and sets the height
 * to the larger dungeon dimension so bigger layouts stay in view.
 */
using System.Linq;
using UnityEngine;

public class CameraOrbiter : MonoBehaviour {
    public float    Distance;
    public float    Speed;
    public float    Height;
    public Vector3  Target;

    float m_timer;

    void Update() {
        m_timer += Time.deltaTime;
        var dungeon = GameObject.Find( "Dungeon" ).GetComponent<Dungeon>();
        // This overwrites any Height set in the inspector on every frame.
        Height = Mathf.Max( dungeon.Width, dungeon.Height );

        transform.LookAt( Target );
        // Sine and cosine of the same angle trace a circle of radius Distance in the XZ plane,
        // with Speed as the angular rate in radians per second.
        transform.position =
            Target + new Vector3(
                Distance * Mathf.Sin( m_timer * Speed ),
                Height,
                Distance * Mathf.Cos( m_timer * Speed ) );
    }

}
