/*
 * Shows a title, a scrolling list of result strings drawn as they are in each column, and one
 * centred OK button. OK reports the OK button's name through OnChoice and destroys the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DungeonResultsUI : UIDialog {

    public Rect TitleArea;
    public Rect DialogArea;
    public Rect OptionsArea;

    public System.Action<string> OnChoice;

    public string Title;
    public string Text;

    public List<string> Items = new List<string>();

    public HeaderColumn[] Columns;

    // First item shown from list
    private int m_firstItem;

    void OnGUI() {
        GameUI.Setup();

        GUI.Box( TitleArea, string.Empty );
        GameUI.Label( TitleArea.x + TitleArea.width * 0.5f, TitleArea.y + 2, Title, TextAlignment.Center );

        // m_firstItem is passed by ref so the list's scroll position lasts between frames, and
        // every item is reported as enabled.
        GameUIEx.DrawList<string>( GameUIEx.ListOptions.Default, DialogArea, Columns,
            ( column, item ) => { return item; },
            null,
            Items, ref m_firstItem, -1, null, null,
            ( item ) => { return true; },
            null );

        GUI.Box( OptionsArea, string.Empty );

        // Centres a single button: the leftover width after one spacing plus one button is halved.
        float bx = OptionsArea.x + ( OptionsArea.width - ( GameUI.ButtonSpacing + GameUI.ButtonWidth ) ) * 0.5f;
        float by = OptionsArea.y + OptionsArea.height - GameUI.ButtonSpacing - GameUI.ButtonHeight;

        if ( GameUI.Button( bx, by, GameUI.OkButton ) ) {
            if ( OnChoice != null ) OnChoice( GameUI.OkButton.Name );
            Destroy( gameObject );
        }
    }
}
