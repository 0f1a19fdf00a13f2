/*
 * Shows a one-off message on the world map. The message is DialogText, shown as the object's
 * description. Choosing "Ok" in the world-object dialog re-enables WorldUI, clears the interacting
 * flag and removes the object from the world.
 */
using UnityEngine;

public class DialogWorldObject : WorldObject
{
	public string DialogText;

	bool m_interacting;

	public DialogWorldObject()
	{
		
	}

	public DialogWorldObject( WorldObjectType type, Point pos)
			: base( type, pos)
	{
	}

	public override bool WantInteraction( WorldParty party)
	{
		return true;
	}

	public override void Draw( HexTileRenderer renderer)
	{
	}

	public override void BeginInteraction( WorldParty party)
	{
		base.BeginInteraction( party);

		var object_ui = UIManager.ShowDialog( WorldUI.Instance.WorldObjectUI) as WorldObjectUI;

		object_ui.WorldObject = this;

		object_ui.WorldObject = this;
		object_ui.ShowIcon = false;

		object_ui.OnChoice = (result) => {

			if( "Ok" == result)
			{
				WorldUI.Instance.enabled = true;
				m_interacting = false; 

				Game.World.RemoveObject( this);
			}
		};

		m_interacting = true;
	}

	/// <summary>
	/// While the dialog is open this returns false and keeps WorldUI disabled.
	/// </summary>
	public override bool Interact()
	{
		WorldUI.Instance.enabled = !m_interacting;
		
		return !m_interacting;
	}

	public override bool AutoInteraction( WorldParty party)
	{
		return true;
	}

	public override string Description {
		get {
			return DialogText;
		}
	}
}
