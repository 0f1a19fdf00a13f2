/*
 * Generic base dialog for battle list menus. Each OnGUI frame it passes m_items and its virtual
 * hooks (column text, icons, tooltips, selectability, selection, use) to GameUIEx.DrawList, then
 * checks the Cancel key. Subclasses fill m_items and override the hooks; a used item is reported
 * through the OnUsed event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleMenuUI<T> : UIDialog
{
    public Rect SelectionWindow;
    public bool HideCancelButton;
    public Vector2 CancelLocation;
    public HeaderColumn[] Columns;
    public Character Executor;

    protected List<T> m_items;
    protected int m_firstItem;
    /// <summary>
    /// -1 means no row is selected; subclasses test SelectedItem against -1 before indexing
    /// m_items.
    /// </summary>
    protected int m_selectedItem = -1;

    public event Action<T> OnUsed;

    protected int SelectedItem { get { return m_selectedItem; } }

    protected void Start()
    {
        m_firstItem = 0;
        m_selectedItem = -1;
    }

    protected virtual void ItemUsed(T item)
    {
        // The event is raised without a null check, so a handler must be subscribed before any
        // item can be used.
        OnUsed(item);
    }

    protected virtual string FormatColumn(HeaderColumn column, T item)
    {
        return string.Empty;
    }
    protected virtual TextureAtlasEntry GetIcon(HeaderColumn column, T item)
    {
        return null;
    }

    protected virtual void OnColumnSelected(HeaderColumn column)
    {
    }

    protected virtual bool CanSelect(T item)
    {
        return false;
    }

    protected virtual string GetToolTip(int iItem)
    {
        return string.Empty;
    }

    /// <summary>
    /// Hotkeys follow list position: indices 0 to 8 map to '1' to '9', index 9 to '0', and 10 to 35
    /// to 'A' to 'Z', e.g. index 12 gives 'C'; indices 36 and above get '\0'.
    /// </summary>
    protected char GetKey(T item)
    {
        int index = m_items.IndexOf(item);

        if (index < 9)
        {
            return (char)('1' + index);
        }
        else if (index == 9)
        {
            return '0';
        }
        return index > 9 && index < 36
            ? (char)('A' + (index - 10))
            : '\0';
    }

    protected virtual void SelectItem(int item)
    {
        m_selectedItem = item;
    }

    protected virtual void OnGUI()
    {
        GameUI.Setup();

        GameUIEx.DrawListToolTip = GetToolTip;
        // m_firstItem is passed by ref so DrawList can store the scroll position between frames.
        GameUIEx.DrawList(GameUIEx.ListOptions.Default, SelectionWindow, Columns, FormatColumn, GetIcon, m_items, ref m_firstItem, m_selectedItem, OnColumnSelected, SelectItem, CanSelect, ItemUsed);

        if (GameUI.KeyPressed(KeyCommand.Cancel))
        {
            OnCancel();
        }
    }
}
