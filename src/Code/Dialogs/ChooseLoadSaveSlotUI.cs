using UnityEngine;
using System;
using System.Collections.Generic;

public class ChooseLoadSaveSlotUI : UIDialog {

    /// <summary>
    /// ChooseSaveSlot reads this many entries, so any list passed to it needs at least this many.
    /// </summary>
    public const int NumSaveGameSlots = 6;

    const float SaveSlotLeftX = 4;
    const float SaveSlotRightX = 162;
    const float SaveSlotY = 58;
    const float SaveSlotWidth = 154;
    const float SaveSlotHeight = 40;
    const float SaveSlotSpacing = 4;


    public string Title = string.Empty;

    public UIDialog KeyboardConfig;

    public Action<int, bool> OnSlotChosen;

    public Rect TitleRect;
    public Rect BackgroundRect;

    public bool IsLoading;
    public bool AllowAutoSave;
    private bool ShowAutoSave;

    private List<string> m_gameInfo;

    void Awake() {
        // ShowAutoSave is still false here, so the regular save slots are listed first.
        m_gameInfo = GetSaveGameInfo( ShowAutoSave );
    }

    /// <summary>
    /// This returns one entry per slot, including empty ones, so the slot index matches the list
    /// index.
    /// </summary>
    public static List<string> GetSaveGameInfo( bool autosave ) {
        List<string> saveInfo = new List<string>();
        for ( int i = 0; i < NumSaveGameSlots; ++i ) {
            string gameName = string.Empty;
            if ( autosave ) {
                gameName = SaveLoadXml.GetAutoSaveGameInfo( i );
            } else {
                gameName = SaveLoadXml.GetSaveGameInfo( i );
            }
            saveInfo.Add( gameName );
        }

        return saveInfo;
    }

    private string GetTitle() {
        // An explicitly set Title overrides the generated one.
        if ( string.Empty != Title ) {
            return Title;
        }

        if ( IsLoading ) {
            if ( ShowAutoSave ) {
                return "Load Autosave";
            }
            return "Load Game";
        }
        return "Save Game";    
    }

    void OnGUI () {
        GameUI.Setup();

        GUI.Box( BackgroundRect, string.Empty );
        GameUI.Label(BackgroundRect.x + BackgroundRect.width * 0.5f, BackgroundRect.y + 8, GetTitle(), TextAlignment.Center );

        // When saving, empty slots can be picked to write into. When loading, only occupied slots
        // can.
        int slotNum = ChooseSaveSlot( !IsLoading, m_gameInfo );
        // -1 means no slot was clicked this frame.
        if ( slotNum != -1 ) {
            if ( OnSlotChosen != null ) OnSlotChosen( slotNum, ShowAutoSave );
            if ( null != OnDone ) OnDone();
            Destroy( gameObject );
        } else {
            if ( IsLoading && AllowAutoSave ) {
                float buttonWidth = 64.0f;
                float buttonHeight = 16.0f;

                if ( GameUI.TextButton( new Rect( BackgroundRect.x + BackgroundRect.width * 0.25f - buttonWidth * 0.5f, 
                                                    BackgroundRect.y + 22, buttonWidth, buttonHeight ), "Save Games", ShowAutoSave ) ) {
                    ShowAutoSave = false;
                    // Reload the slot info because regular saves and autosaves come from different
                    // sources.
                    m_gameInfo = GetSaveGameInfo( ShowAutoSave );
                }

                if ( GameUI.TextButton( new Rect( BackgroundRect.x + BackgroundRect.width * 0.75f - buttonWidth * 0.5f, 
                                                    BackgroundRect.y + 22, buttonWidth, buttonHeight ), "Autosaves", !ShowAutoSave ) ) {
                    ShowAutoSave = true;
                    // Reload the slot info for the autosave source.
                    m_gameInfo = GetSaveGameInfo( ShowAutoSave );
                }
            }
        }   

        // The position is measured from the bottom right of the 320 by 240 layout these screens
        // use.
        if ( GameUI.Button(320 - GameUI.ButtonWidth - GameUI.ButtonSpacing, 240 - GameUI.ButtonHeight - GameUI.ButtonSpacing * 3, GameUI.CancelButton) ) {
            if ( OnCancel != null ) OnCancel();
            if ( null != OnDone ) OnDone();
            Destroy( gameObject );
        }
    }

    // This function is shared between the save game dialog and summoning
    // The control ids must be unquie or else its possible multiple items will get selected
    public static int ChooseSaveSlot( bool enableEmptySlots, List<string> saveGameInfo ) {
        // Display 6 slots in 2 columns of three
        for ( int i = 0; i < NumSaveGameSlots; i++ ) {

            // Calculate the name X based on the index and left or right column
            float saveX = (SaveSlotLeftX * ( 1 - ( i % 2 ) ) ) + ( ( SaveSlotRightX ) * ( i % 2 ) );
            // Even indices go in the left column (x 4) and odd ones in the right (x 162). Rows
            // step by height plus spacing. For example, i = 3 gives x 162 and y 58 + 44 * 1 = 102.
            float saveY = SaveSlotY + ( ( SaveSlotHeight + SaveSlotSpacing ) * ( i / 2 ) );

            // Grab save slot text
            string saveText = saveGameInfo[i];

            // if the save info doesn't start with a version, then its not compatiable or is empty
            if ( !saveText.StartsWith( "V" ) ) {
                // Anything without the version prefix is shown as an empty slot.
                saveText = string.Empty;
            }

            bool enabled = enableEmptySlots || ( string.Empty != saveText );
            string text = saveText == string.Empty ? "Empty Slot" : "Game\n" + saveText;

            // The party info takes up half of the save slot, so correct for it
            Rect buttonArea = new Rect( saveX, saveY, SaveSlotWidth, SaveSlotHeight );

            // If its not an empty slot - or if we're saving
            if ( enabled ) {
                string buttonText = text;
                TextureAtlasEntry icon = null;
                if (saveText != string.Empty) {
                    // The info is comma separated. Field 1 is the name, field 2 the wizard index
                    // and field 3 the day. int.Parse throws if field 2 isn't a number.
                    string[] info = saveText.Split(',');
                    int wizardnum = 0;

                    // if there is more, assume second bit is wizard type
                    if (info.Length > 2) {
                        wizardnum = int.Parse(info[2]);
                    }

                    string dayText = string.Empty;
                    if (info.Length > 3) {
                        dayText = "Day " + info[3].Trim() + "\n";
                    }

                    // recalc button area with extra space for the profile icon and how much its pushed over
                    buttonArea = new Rect(saveX+GameUI.ProfileWidth, saveY, SaveSlotWidth - GameUI.ProfileWidth, SaveSlotHeight);

                    // wizardnum stays 0 when the field is absent. It must be a valid index into
                    // GetWizards().
                    string wizardPortraitName = WizardType.GetWizards()[wizardnum].Portrait;
                    icon = GameUI.Icons.FindEntry(wizardPortraitName);
                    // Each space becomes a line break so the name stacks inside the narrowed
                    // button.
                    buttonText = dayText + info[1].Replace(" ", "\n");
                }

                // Return on the click, so the slots after it are not drawn this frame.
                if ( GUI.Button(buttonArea, buttonText ) ) {
                    return i;
                }
                // The portrait goes at saveX, in the space freed by shifting the button right by
                // ProfileWidth. It is drawn after the button so it appears on top.
                if (icon != null)
                {
                    // Draw the button first, then draw the profile over top of it
                    GameUI.DrawTexture(GameUI.Icons, icon, saveX, saveY, TextAlignment.Left);
                }
            } else {
                GUI.Box( buttonArea, string.Empty );
            }            
        }

        return -1;
    }
}
