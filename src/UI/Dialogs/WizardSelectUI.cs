/*
 * Shows one wizard at a time from WizardType.GetWizards, with its texture, name, description and
 * power text. Next and Prev step through the list and wrap around at either end. OK stores the
 * chosen index in Game.Wizard, then calls OnDone if it is set and destroys the dialog. OnGUI
 * indexes the array that Start fills, so at least one wizard asset must exist.
 */
using UnityEngine;

public class WizardSelectUI : UIDialog
{
    public Rect TitleRect;
    public Rect MenuRect;
    public Rect WizardRect;

    public Vector3 WizardPos;

    public int CurrentWizard;

    public ButtonInfo NextButton;
    public Vector2 NextButtonPos;

    public ButtonInfo PrevButton;
    public Vector2 PrevButtonPos;

    WizardType[] m_wizards;

    void Start()
    {
        // This is the shared cached array, so CurrentWizard is an index into the same order that
        // GetWizards gives elsewhere.
        m_wizards = WizardType.GetWizards();
        ChangeWizard(0);
    }

    void ChangeWizard(int wiz)
    {
        CurrentWizard = wiz;
    }

    public void OnGUI()
    {
        GameUI.Setup();

        GUI.Box(TitleRect, string.Empty);
        GameUI.CenteredLabel(TitleRect.x + TitleRect.width * 0.5f, TitleRect.y + TitleRect.height * 0.5f, "Wizard Selection");

        GUI.DrawTexture(WizardRect, m_wizards[CurrentWizard].Texture);

        GUI.Box(MenuRect, string.Empty);

        // Insets the menu box by the skin's box border, so the labels and OK button sit inside its
        // frame.
        Rect contentRect = GUI.skin.box.border.Remove(MenuRect);

        GameUI.Label(contentRect.x + contentRect.width * 0.5f, contentRect.y + 2f, m_wizards[CurrentWizard].Name, TextAlignment.Center);
        GameUI.Label(contentRect.x + contentRect.width * 0.5f, contentRect.y + 16f, m_wizards[CurrentWizard].Description, TextAlignment.Center);
        GameUI.Label(contentRect.x + contentRect.width * 0.5f, contentRect.y + 40f, m_wizards[CurrentWizard].PowerDescription, TextAlignment.Center);

        
        if (GameUI.Button(contentRect.xMax - GameUI.ButtonWidth, contentRect.yMax - GameUI.ButtonHeight, GameUI.OkButton))
        {
            // apply wizard
            Game.Wizard = CurrentWizard;

            if (OnDone != null)
                OnDone();
            Destroy(gameObject);
        }
        if (GameUI.Button(NextButtonPos.x, NextButtonPos.y, NextButton))
        {
            // With 3 wizards, index 2 becomes (2 + 1 + 3) % 3 = 0, wrapping to the first.
            ChangeWizard((CurrentWizard + 1 + m_wizards.Length) % m_wizards.Length);
        }
        if (GameUI.Button(PrevButtonPos.x, PrevButtonPos.y, PrevButton))
        {
            // Adding Length keeps the left operand non-negative, since C# % keeps the dividend's
            // sign: from 0 with 3 wizards, (0 - 1 + 3) % 3 = 2.
            ChangeWizard((CurrentWizard - 1 + m_wizards.Length) % m_wizards.Length);
        }
    }
}
