/*
 * Draws its base dialog's title, text and button layout, but puts the text inside a scroll view. A
 * click reports the button's name through OnChoice, then calls OnDone, then destroys the dialog.
 * Start hands off to the base Start, so Buttons becomes just the OK button when none were set.
 */
using UnityEngine;

// Variation of the AdventureDialogUI that allows for scrolling long text
public class AdventureDialogScrollUI : AdventureDialogUI {

    private Vector2 m_scrollPos;

    protected new void Start() {
        base.Start();
    }

    /// <summary>
    /// Generates Text Area GUI
    /// </summary>
    private void OnGUI() {

        GameUI.Setup();

        GUI.Box( TitleArea, string.Empty );
        GameUI.Label( TitleArea.x + TitleArea.width * 0.5f, TitleArea.y + 2, Title, TextAlignment.Center );

        GUI.Box( DialogArea, string.Empty );
        Rect scrollArea = new Rect( DialogArea.x + 2, DialogArea.y + 2, DialogArea.width - 4, DialogArea.height - 4 );

        GUILayout.BeginArea( scrollArea );
        // The returned offset is stored back into m_scrollPos so the scroll position carries over
        // to the next OnGUI pass instead of resetting.
        m_scrollPos = GUILayout.BeginScrollView( m_scrollPos, GUILayout.Width( scrollArea.width ), GUILayout.Height(scrollArea.height) );
        GUILayout.TextArea( Text );
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        GUI.Box( OptionsArea, string.Empty );

        float buttonSpace = GameUI.ButtonSpacing + GameUI.ButtonWidth;
        // The row is Buttons.Length times (spacing + width) wide, and half the leftover width goes
        // on the left, which centres the row.
        float bx = OptionsArea.x + ( OptionsArea.width - ( GameUI.ButtonSpacing + GameUI.ButtonWidth) * Buttons.Length ) * 0.5f;
        float by = OptionsArea.y + OptionsArea.height - GameUI.ButtonSpacing - GameUI.ButtonHeight;

        for ( int i = 0; i < Buttons.Length; i++ ) {
            if ( GameUI.Button( bx, by, Buttons[i] ) ) {
                if ( OnChoice != null ) OnChoice( Buttons[i].Name );
                if ( null != OnDone ) OnDone();
                Destroy( gameObject );
                // The dialog is being destroyed, so no further buttons are drawn.
                break;
            }
            bx += buttonSpace;
        }
    }
}
