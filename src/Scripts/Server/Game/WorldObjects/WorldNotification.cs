/*
 * Notifications are world entities with a type and a state that starts at New and is set to
 * Handled or Resolved. Resolving also removes the notification from the world's event list. XML
 * reading and writing add the type and then the state after the base position.
 * NotificationWorldEvent also registers its position as a view point with the world UI, with or
 * without a message.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using UnityEngine;

public class WorldNotification : WorldEntity
{
    public WorldNotificationType Type;
    public WorldNotificationState State;

    protected WorldNotification()
    {
    }

    protected WorldNotification(Point position, WorldNotificationType type)
        : base(position)
    {
        Type = type;
        State = WorldNotificationState.New;
    }

	public virtual void NextTurn()
	{
	}

    public virtual bool Handle()
    {
        State = WorldNotificationState.Handled;
        return true;
    }

    public virtual bool Resolve()
    {
        State = WorldNotificationState.Resolved;
        Game.World.Events.Remove(this);
        return true;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // The read order must match WriteXml: type first, then state.
        Type = reader.Read<WorldNotificationType>();
        State = reader.Read<WorldNotificationState>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<WorldNotificationType>(Type);
        writer.Write<WorldNotificationState>(State);
    }
}

public class NotificationWorldEvent : WorldNotification
{
    public NotificationWorldEvent(Point position, WorldNotificationType type)
        : base(position, type)
    {
        WorldUI.Instance.AddViewPoint(position);
    }

    public NotificationWorldEvent(Point position, WorldNotificationType type, string msg)
        : base(position, type)
    {
        WorldUI.Instance.AddViewPoint(position, msg);
    }
}
