 /*
  * Serves world sites that open their own tabbed interface when a party visits, and a simple
  * dialog when the site is only inspected without a party. Cleared and TurnCleared are saved for
  * derived sites such as the thieves' guild, and m_interacting keeps the world UI disabled while a
  * dialog is open.
  */
 using System;
 using System.Xml;
 using UnityEngine;

public class InteractiveWorldObject : WorldObject
{
    /// <summary>
    /// Set elsewhere; derived classes read it, together with TurnCleared, to decide when the site
    /// resets.
    /// </summary>
    public bool Cleared;
    public int TurnCleared;

    private bool m_interacting;

    public InteractiveWorldObject() : base()
    {
    }

    public InteractiveWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
    }

    public override bool WantInteraction( WorldParty party )
    {
        return true;
    }

    public override void BeginInteraction( WorldParty party )
    {
        base.BeginInteraction( party );

        // With no party, only an information dialog with the site's icon is shown.
        if ( party == null )
        {
            var ui = UIManager.ShowDialog( WorldUI.Instance.WorldObjectUI ) as WorldObjectUI;
            ui.WorldObject = this;
            ui.ShowIcon = true;
            ui.OnChoice = ( result ) =>
            {
                if ( result == "Ok" )
                {
                    m_interacting = false;
                }
            };
        }
        else
        {
            // A party gets an instance of the type's UI prefab, wired to the party, the type and
            // this object; its OnDone re-enables the world UI.
            var uiObj = Instantiate( Type.UI ) as Transform;
            var tabbedUI = uiObj.GetComponent<TabbedWorldUI>();
            tabbedUI.InteractingParty = party.Party;
            tabbedUI.WorldObjectType = Type;
            tabbedUI.WorldObject = this;
            tabbedUI.OnDone = () =>
            {
                WorldUI.Instance.enabled = true;
                m_interacting = false;
            };
        }

        m_interacting = true;
    }

    public override string Description
    {
        get
        {
            if ( m_interacting )
            {
                // Shows the interaction text while a dialog is open and the normal description
                // otherwise.
                return Type.InteractiveDescription;
            }

            return base.Description;
        }
    }

    public override bool Interact()
    {
        WorldUI.Instance.enabled = !m_interacting;
        return !m_interacting;
    }

    public override void ReadXml( XmlReader reader )
    {
        base.ReadXml( reader );

        Cleared = reader.Read<bool>();
        TurnCleared = reader.Read<int>();
    }

    public override void WriteXml( XmlWriter writer )
    {
        base.WriteXml( writer );

        writer.Write( Cleared );
        writer.Write( TurnCleared );
    }
}
