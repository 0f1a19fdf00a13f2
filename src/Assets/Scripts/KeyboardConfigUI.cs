/*
 * A dialog for editing key bindings. Start copies GameUI.KeyCommands into a working dictionary,
 * and the list shows every command except a few reserved ones. Using a row opens an edit box that
 * collects pressed keys until Escape, Cancel or Ok. Ok in the edit box replaces that command's
 * keys in the working copy only. The dialog's own Ok writes the copy back to GameUI.KeyCommands,
 * calls OnDone, saves the config and destroys the dialog. Cancel discards it. While editing, the
 * list is drawn inactive and the outer buttons are disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeyboardConfigUI : UIDialog
{
    public Rect TitleRect;
    public Rect ListRect;
    public Rect ButtonRect;
    public HeaderColumn[] Columns;
    public Rect EditRect;

    /// <summary>
    /// Working copy of the bindings; nothing reaches GameUI.KeyCommands until the dialog's Ok.
    /// </summary>
    private Dictionary<KeyCommand, KeyCode[]> m_keys;
    private List<KeyCommand> m_commands;
    private int m_firstCommand = 0;
    private int m_selectedCommand = -1;
    private bool m_editing = false;
    private KeyCommand m_editCommand;
    /// <summary>
    /// Keys gathered for m_editCommand during the current edit; a new empty list is made at each
    /// edit, so saving replaces the bindings rather than appending to them.
    /// </summary>
    private List<KeyCode> m_editKeys;

    public KeyboardConfigUI()
    {
    }

    /// <summary>
    /// Joins the key names with ", ", e.g. {A, Space} gives "A, Space"; an empty sequence gives an
    /// empty string.
    /// </summary>
    private string GetKeyNames(IEnumerable<KeyCode> keys)
    {
        string text = string.Empty;
        for (int i = 0; i < keys.Count(); ++i)
        {
            text += keys.ElementAt(i).ToString();
            if (i != keys.Count() - 1)
                text += ", ";
        }
        return text;
    }

    void Start()
    {
        SetKeys(GameUI.KeyCommands);
    }

    void SetKeys(Dictionary<KeyCommand, KeyCode[]> keys)
    {
        // Copying the dictionary means bindings assigned while editing replace entries only in
        // this copy.
        m_keys = new Dictionary<KeyCommand, KeyCode[]>(keys);
        m_commands = new List<KeyCommand>(m_keys.Keys);
        // These commands are left out of the list so they cannot be rebound here; they keep
        // whatever keys the dictionary holds.
        m_commands.Remove(KeyCommand.None);
        m_commands.Remove(KeyCommand.Ok);
        m_commands.Remove(KeyCommand.Cancel);
        m_commands.Remove(KeyCommand.ScrollUp);
        m_commands.Remove(KeyCommand.ScrollDown);
    }

    void OnGUI()
    {
        GameUI.Setup();
        
        GUI.Box(TitleRect, string.Empty);
        GameUI.Label(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + 2, "Keyboard Config", TextAlignment.Center);
        
        // Marks the list Inactive while the edit box is open.
        GameUIEx.ListOptions options = GameUIEx.ListOptions.Default;
        if (m_editing)
            options |= GameUIEx.ListOptions.Inactive;
        GameUIEx.DrawList<KeyCommand>(
            options,
            ListRect,
            Columns,
            (HeaderColumn column, KeyCommand kc) =>
            {
                if (column.Name == "Keys")
                    return GetKeyNames(m_keys[kc]);
                else
                    return StringEx.CamelToSpace(kc.ToString());
            },
            null,
            m_commands,
            ref m_firstCommand,
            m_selectedCommand,
            null,
            (int selected) =>
            {
                // Selection is frozen while an edit is in progress.
                if (!m_editing)
                    m_selectedCommand = selected;
            },
            (KeyCommand used) => { return true; },
            (KeyCommand used) =>
            {
                m_editing = true;
                m_editCommand = used;
                m_editKeys = new List<KeyCode>();
            });

        GUI.Box(ButtonRect, string.Empty);
        float left = ButtonRect.x + ButtonRect.width / 2;
        left -= (2.0f * GameUI.ButtonWidth + GameUI.ButtonSpacing) / 2.0f;
        float top = ButtonRect.y + (ButtonRect.height - GameUI.ButtonHeight) * 0.5f;
        // Set Default reloads the defaults into the working copy and rebuilds the command list;
        // nothing is saved until Ok.
        if (GameUI.TextButton(new Rect(ButtonRect.x + 10, ButtonRect.y + 10, 80, 16), "Set Default", !m_editing))
            SetKeys(GameUI.GetKeyCommandDefaults());

        left += 32;
        if (GameUI.Button(left, top, GameUI.CancelButton, !m_editing))
        {
            if (null != OnCancel)
                OnCancel();
            // Returning right after Destroy stops the rest of this frame's drawing.
            Destroy(gameObject);
            return;
        }

        left += GameUI.ButtonWidth + GameUI.ButtonSpacing + 32;
        if (GameUI.Button(left, top, GameUI.OkButton, !m_editing))
        {
            GameUI.KeyCommands = m_keys;
            if (null != OnDone)
                OnDone();
            GameUI.SaveConfig();
            Destroy(gameObject);
            return;
        }

        if (m_editing)
        {
            GUI.color = Color.white;
            GUI.Box(EditRect, string.Empty);
            Rect editRect = GUI.skin.box.border.Remove(EditRect);
            GameUI.Label(editRect, StringEx.CamelToSpace(m_editCommand.ToString()) + ": \n" + GetKeyNames(m_editKeys));
            
            Event evt = Event.current;
            // Escape cancels the edit. Any other real key is added once; duplicates are ignored,
            // so pressing A twice still gives "A". Use() consumes the event so it does not reach
            // other GUI code.
            if (evt.isKey)
            {
                if (evt.keyCode == KeyCode.Escape)
                {
                    m_editing = false;
                    evt.Use();
                }
                else if (evt.keyCode != KeyCode.None)
                {
                    if (!m_editKeys.Contains(evt.keyCode))
                        m_editKeys.Add(evt.keyCode);
                    evt.Use();
                }
            }

            if (GameUI.Button(editRect.xMax - 2 * (GameUI.ButtonWidth + GameUI.ButtonSpacing), editRect.yMax - (GameUI.ButtonHeight + GameUI.ButtonSpacing), GameUI.CancelButton, true))
                m_editing = false;

            if (GameUI.Button(editRect.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing, editRect.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.OkButton, true))
            {
                m_editing = false;
                // If no key was pressed, the command is left with an empty key array.
                m_keys[m_editCommand] = m_editKeys.ToArray();
            }
        }
    }
}
