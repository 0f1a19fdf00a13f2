/*
 * Lists the files matching FileFilter in FilePath, read once in Start. The user can select a file
 * by clicking, or pick one directly by using it, which sets the selection, calls OnDone and closes
 * the dialog. OK calls OnDone with whatever is selected, and Cancel calls OnCancel; both destroy
 * the dialog. SelectedFile is how callers read the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Summary:
// Displays list of files in directory
public class FileListUI : UIDialog {

    public Rect TitleRect;
    public Rect ListRect;
    public Rect MessageRect;
    public Rect ButtonRect;

    public string Title;
    public string Message;
    public string FileFilter = "*.*";

    public string FilePath;

    /// <summary>
    /// -1 means nothing is selected, and SelectedFile then returns an empty string, even after OK.
    /// </summary>
    private int m_selectedFile = -1;
    private HeaderColumn[] m_columns;
    private int m_firstFile;

    public List<string> Files;

    public string SelectedFile {
        get {
            if ( m_selectedFile == -1 ) {
                return string.Empty;
            }
            return Files[m_selectedFile];
        }
    }

    protected void Start () {
        // A single column spans the whole list width with its header name hidden, so only file
        // names show.
        m_columns = new HeaderColumn[] { new HeaderColumn() { Name = "File", HideName = true, Width = ListRect.width } };

        // The list is a snapshot taken at Start, and files added later don't appear.
        // Directory.GetFiles throws if FilePath does not exist.
        Files = Directory.GetFiles( FilePath, FileFilter ).ToList();
	}

    protected virtual void OnGUI () {

        // A lower depth draws this dialog on top of GUI with higher depth values.
        GUI.depth = -5;
        GameUI.Setup();

        GUI.Box( TitleRect, string.Empty );
        GameUI.Label( TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, Title, TextAlignment.Center );

        GUI.Box( MessageRect, string.Empty );
        GameUI.Label( MessageRect.x + MessageRect.width * 0.5f, MessageRect.y + 2, Message, TextAlignment.Center );

        GameUIEx.DrawList<string>( GameUIEx.ListOptions.Default, ListRect, m_columns,
                ( column, file ) => { return Path.GetFileName( file ); },
                null,
                Files, ref m_firstFile, m_selectedFile,
                null,
                ( selected ) => {
                    m_selectedFile = selected;
                },
                ( file ) => { return true; },
                ( used ) => {
                    // Using a file sets its index before OnDone runs, so SelectedFile is already
                    // valid inside that callback.
                    m_selectedFile = Files.IndexOf( used );
                    if ( OnDone != null ) { OnDone(); }
                    Destroy( gameObject );
                } );

        // Buttons
        GUI.Box( ButtonRect, string.Empty );

        float bx = ButtonRect.x + ButtonRect.width / 2;
        // Moves left by half of two buttons plus one gap, which centres the Cancel and OK pair.
        bx -= ( ( GameUI.ButtonWidth * 2 ) + GameUI.ButtonSpacing ) / 2;
        float by = ButtonRect.y + ( ButtonRect.height - GameUI.ButtonHeight ) * 0.5f;

        if ( GameUI.Button( bx, by, GameUI.CancelButton ) ) {
            if ( OnCancel != null ) OnCancel();
            Destroy( gameObject );
        }

        bx += GameUI.ButtonWidth + GameUI.ButtonSpacing;
        if ( GameUI.Button( bx, by, GameUI.OkButton ) ) {
            if ( OnDone != null ) OnDone();
            Destroy( gameObject );
        }
    }
}
