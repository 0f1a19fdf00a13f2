 /*
  * Lets a visiting party open a trainer screen. The instantiated prefab gets a PlayerHud bound to
  * the party and a TrainerUI given this trainer's type, and finishing destroys the screen and
  * re-enables the world UI.
  */
 using System;
 using UnityEngine;
 using System.Xml;

public class TrainerWorldObject : WorldObject
{
    private bool m_interacting;

    public TrainerWorldObject() : base()
    {
    }

    public TrainerWorldObject( WorldObjectType type, Point pos )
        : base( type, pos )
    {
    }

    private WorldTrainerType TrainerType
    {
        get { return Type as WorldTrainerType; }
    }

    public override bool WantInteraction( WorldParty party )
    {
        // Only a party can start an interaction; plain inspection does nothing here.
        return party != null;
    }

    public override void BeginInteraction( WorldParty party )
    {
        base.BeginInteraction( party );

        if ( party != null )
        {
            WorldUI.Instance.enabled = false;

            var uiObj = Instantiate( TrainerType.TrainerUI ) as Transform;
            var ui = uiObj.GetComponent<PlayerHud>();
            ui.Party = party.Party;
            // Disable mode is set on the party HUD inside the trainer screen.
            ui.Mode = PlayerHudMode.Disable;
            ui.OnDone = () =>
            {
                m_interacting = false;
                WorldUI.Instance.enabled = true;
                // The instantiated screen is destroyed when done, so each visit builds a new one.
                Destroy( uiObj.gameObject );
            };

            var trainerUI = uiObj.GetComponent<TrainerUI>();
            trainerUI.TrainerType = TrainerType;
            trainerUI.WorldObject = this;

            m_interacting = true;
        }
    }

    public override bool Interact()
    {
        WorldUI.Instance.enabled = !m_interacting;
        return !m_interacting;
    }

    /// <summary>
    /// A trainer adds no state to the save; m_interacting is runtime-only and is not written.
    /// </summary>
    public override void ReadXml( XmlReader reader )
    {
        base.ReadXml( reader );
    }

    public override void WriteXml( XmlWriter writer )
    {
        base.WriteXml( writer );
    }
}
