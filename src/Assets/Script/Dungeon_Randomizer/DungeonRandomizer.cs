/*
 * Builds a new random dungeon each time a timer runs out, points the orbiting camera at its
 * centre, and saves one numbered screenshot shortly after each rebuild.
 */
using System;
using UnityEngine;

public class DungeonRandomizer : MonoBehaviour {
    public float    Timer = 10;
    public DungeonStyle[] Styles;

    float m_timer = 0;

    int m_screenShotCounter;
    bool m_ssTaken;

    void Start() {
        NewDungeon();
    }

    void Update() {
        // The timer advances a fixed 1/30 per frame rather than by real time, so Timer counts in
        // units of 30 frames; Timer 10 means 300 frames.
        m_timer += 1.0f / 30.0f;
        if( m_timer > Timer ) {
            // Subtracting keeps any overshoot instead of resetting to zero.
            m_timer -= Timer;
            m_ssTaken = false;
            NewDungeon();
        }

        // Waiting past 0.5 gives the new dungeon about 15 frames to appear before the capture, and
        // m_ssTaken allows one capture per dungeon.
        if( m_timer > 0.5f && !m_ssTaken ) {
            m_ssTaken = true;
            Application.CaptureScreenshot( "c:/temp/ss/dgn_" + m_screenShotCounter.ToString( "D4" ) + ".png");
            ++m_screenShotCounter;
        }
    }

    void NewDungeon() {
        var dungeon = GameObject.Find( "Dungeon" ).GetComponent<Dungeon>();
        dungeon.Style = Styles.FromArray();
        dungeon.Seed = MyRandom.Range( Int32.MinValue, Int32.MaxValue );
        dungeon.Width = MyRandom.Range( 12, 32 );
        dungeon.Height = MyRandom.Range( 12, 32 );

        // Centre of the new grid, so the orbit circles the middle of the layout.
        Camera.main.GetComponent<CameraOrbiter>().Target = new Vector3( dungeon.Width / 2, 0, dungeon.Height / 2 );

        RenderSettings.ambientLight = Color.black;
        RenderSettings.fog = false;
    }

}
