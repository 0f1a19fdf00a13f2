using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

//////////////////////////////////////////////////////
/// The UIManager keeps track of the all the dialogs
/// in the game, the current dialog is the one the
/// player sees.
/// 
/// Example: getting a quest dialog creates another
/// dialog on top of the current one and that
/// dialog has focus, becoming the new current dialog.
/// 
/// -If a curret action takes longer than a single frame,
///  The dialog manager must disable the current dialog
///  and create a new one for the player.
///  
/// -The leftover dialog must remain in the game until
///  it is destroyed.
/// 
public class UIManager : MonoBehaviour {

    public static UIManager Instance;

    #region Game Dialogs
    public UIDialog GameMenu;
    public UIDialog QuestMenu;
    public UIDialog HelpMenu;

    public List<UIDialog> Dialogs;
    #endregion
    
    private class QueuedDialog
    {
        public GameMode Mode;
        public UIDialog Dialog;
    }
    List<QueuedDialog> m_queue = new List<QueuedDialog>();

    /// <summary>
    /// Topmost entry in Dialogs whose dialogEnabled is set. Null when the list is empty or no entry
    /// is enabled. Needs Instance, and the list is created only in Awake.
    /// </summary>
    public static UIDialog CurrentDialog
    {
        get 
        {
            if (Instance.Dialogs.Count() == 0)
                return null;

            // Find the top-most dialog that is enabled
            int i = Instance.Dialogs.Count - 1;
            while (i >= 0 && !Instance.Dialogs[i].dialogEnabled) i--;
            if (i >= 0)
                return Instance.Dialogs[i];

            return null;
        }
    }
    void GameModeChanged()
    {
        // Since a mode was just changed move any queued
        // dialogs to the current one.
        foreach (QueuedDialog item in m_queue)
        {
            // Only items queued for the mode now active are shown. Each one is pushed on top of
            // the one before, so the last match ends up current.
            if (item.Mode == Game.CurrentMode)
            {
                SetDialogMode();
                SetCurrentDialog(item.Dialog);
            }
        }

        // Remove the queued dialogs we just used
        m_queue.RemoveAll(d => d.Mode == Game.CurrentMode);
    }
    /// <summary>
    /// Shows the dialog at once when mode is already current. Otherwise it is created disabled and
    /// joins Dialogs only when GameModeChanged runs in that mode. Either way the instance is
    /// returned so the caller can set it up.
    /// </summary>
    public static UIDialog QueueDialog(GameMode mode, UIDialog dialogType)
    {
        if (mode == Game.CurrentMode)
        {
            // If the mode is current, that means
            // we must show the dialog immediately
            return ShowDialog(dialogType);
        }

        // Otherwise queue it for use by the mode
        UIDialog dialog = Instantiate(dialogType) as UIDialog;
        // Parenting under the DontDestroyOnLoad manager keeps the dialog alive across scene loads.
        dialog.transform.parent = Instance.transform;
        dialog.enabled = false;
        Instance.m_queue.Add(new QueuedDialog(){ Mode = mode, Dialog = dialog });
        return dialog;
    }
	public static UIDialog ShowDialog(UIDialog dialogType)
	{
        // The mode's own UI must be switched off before the dialog takes focus.
        Instance.SetDialogMode();
	
        UIDialog newDialog = Instantiate(dialogType) as UIDialog;
        newDialog.transform.parent = Instance.transform;

        Instance.SetCurrentDialog(newDialog);

        return newDialog;
	}
    /// <summary>
    /// In Adventure, switches TurnManager to InteractUI unless it is in Battle, which keeps
    /// running. The other modes disable their UI component. DestroyDialog undoes this once no
    /// enabled dialog is left.
    /// </summary>
    void SetDialogMode()
    {
        if (Game.CurrentMode == GameMode.Adventure)
        {
            TurnManager manager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();

            if (manager.Mode == TurnManager.TurnModes.Battle)
            {
                // Battle keeps its mode
            }
            else
            {
                manager.Mode = TurnManager.TurnModes.InteractUI;
            }
        }
        else if (Game.CurrentMode == GameMode.World)
        {
            WorldUI.Instance.enabled = false;
        }
        else if (Game.CurrentMode == GameMode.Town)
        {
            TownUI UI = GameObject.Find("TownUI").GetComponent<TownUI>();
            UI.enabled = false;
        }
        else if (Game.CurrentMode == GameMode.MainMenu)
        {
            MainMenu UI = GameObject.Find("Main Menu").GetComponent<MainMenu>();
            UI.enabled = false;
        }
        else if (Game.CurrentMode == GameMode.Intro)
        {
            // This can happen in the intro, so no issue
        }
        else
        {
            Debug.LogWarning("Dialog change in mode " + Game.CurrentMode);
        }
    }
    void SetCurrentDialog(UIDialog dialog)
    {
        // The previous top is disabled but kept in Dialogs, so DestroyDialog can give it focus
        // again.
        UIDialog current = CurrentDialog;
        if (null != current)
        {
            current.enabled = false;
        }
        dialog.enabled = true;
        
        Instance.Dialogs.Add(dialog);

        MessageLog.ClearMessages();
    }
    /// <summary>
    /// Called to remove the current dialog and move to the
    /// one below it.
    /// 
    /// whoever is calling this is resposible to doing whatever
    /// cleanup is required for correctly resuming the game.  This
    /// would include:
    /// 
    /// The world is "active", this includes non-mode computations and
    /// timers (e.g. battle).  If you need something paused you must
    /// handle the pausing, or use an event method such as this one to
    /// resume the action.
    /// 
    /// </summary>
    public static void DestroyDialog(UIDialog dialog)
    {
        // A dialog not in the stack is ignored, so a second call for the same dialog does nothing.
        if (!Instance.Dialogs.Contains(dialog))
            return;
        // Only detaches it from the stack; the GameObject is not destroyed here.
        Instance.Dialogs.Remove(dialog);

        // We have destroyed a dialog, move to the next in the game
        UIDialog current = CurrentDialog;
        // While another dialog remains, it takes focus and the mode UI stays off.
        if (null != current)
        {
            current.enabled = true;
        }
        else if (Game.CurrentMode == GameMode.Adventure)
        {
            TurnManager manager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();

            // If we were in battle, don't change the mode
            if (manager.Mode == TurnManager.TurnModes.Battle)
            {
                // Do nothing, the update loop will continue execution
            }
            else
            {
                manager.Mode = TurnManager.TurnModes.Adventure;
            }
        }
        else if (Game.CurrentMode == GameMode.World)
        {
            WorldUI.Instance.enabled = true;
        }
        else if (Game.CurrentMode == GameMode.Town)
        {
            // Can be null when SelectWorldDialog is destroyed in an adventure
            GameObject townUIObject = GameObject.Find("TownUI");
            // Town and MainMenu look their object up by name and tolerate its absence; Adventure
            // and World do not.
            if (townUIObject != null)
            {
                TownUI UI = townUIObject.GetComponent<TownUI>();
                UI.enabled = true;
            }
        }
        else if (Game.CurrentMode == GameMode.MainMenu)
        {
            GameObject menu = GameObject.Find("Main Menu");
            if (null != menu)
            {
                MainMenu UI = menu.GetComponent<MainMenu>();
                UI.enabled = true;
            }
        }
        else
        {
            Debug.LogWarning("Dialog change in mode " + Game.CurrentMode);
        }
    }

    void Awake()
    {
        // The first instance wins; any later copy destroys itself.
        if (null == Instance)
        {
            Dialogs = new List<UIDialog>();
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    void OnGUI()
    {
        if (null != CurrentDialog && Game.CurrentMode == GameMode.Town) // We know which mode we are on
        {
            GameUI.Setup();

            // If this is the "top level" dialog, then show the resources and party
            if (CurrentDialog == Dialogs[0])
                GameUI.ShowWorldResources();
        }
	}
}
