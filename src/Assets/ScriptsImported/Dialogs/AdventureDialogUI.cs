using UnityEngine;
using System;

// Class used during adventures to show simple decriptive text and options
// There is one large title area, a large text area for the descriptive text
// and an optional options area which is always along the bottom, and a set of buttons
// along the right
public class AdventureDialogUI : UIDialog {

    public Rect TitleArea;
    public Rect DialogArea;
    public Rect OptionsArea;

    public Action<string> OnChoice;

    // Delegate controls drawing custom options area
    // return true to consume events
    public Func<Rect, bool> OnCustomOptions;

    public ButtonInfo[] Buttons { get; set; }

    public string Title;
    public string Text;

    /// <summary>
    /// Default to a single OK button so OnGUI can index Buttons without checking for null.
    /// </summary>
    protected void Start() {
        if ( Buttons == null ) {
            Buttons = new ButtonInfo[]{ GameUI.OkButton };
        }
    }

    /// <summary>
    /// OnChoice is reported before OnDone, and the dialog is destroyed last.
    /// </summary>
    private void ButtonClicked( ButtonInfo btn ) {
        if ( OnChoice != null ) OnChoice( btn.Name );
        if ( null != OnDone ) OnDone();
        Destroy( gameObject );
    }

    /// <summary>
    /// Generates Text Area GUI
    /// </summary>
    private void OnGUI() {

        GameUI.Setup();

        GUI.Box( TitleArea, string.Empty );
        GameUI.Label( TitleArea.x + TitleArea.width * 0.5f, TitleArea.y + 2, Title, TextAlignment.Center );

        Rect displayTextArea = DialogArea;
        GUI.TextArea( displayTextArea, Text );

        GameUIEx.ButtonStrip( OptionsArea, Buttons, ButtonClicked );

        // If only one button, and escape on the keyboard pressed, treat it as that button press
        if ( Buttons.Length == 1 && GameUI.KeyPressed( KeyCommand.Cancel ) ) {
            // With a single choice, Cancel (Escape) is treated as clicking it, so the dialog can
            // always be dismissed from the keyboard.
            ButtonClicked( Buttons[0] );
        }
    }
}
