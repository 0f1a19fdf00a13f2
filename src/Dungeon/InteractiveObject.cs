/*
 * Gives dungeon objects a grid cell and a set of overridable hooks for clicks, player or object
 * movement and interaction. Start resets the GridTransform and registers it with the dungeon's
 * BlockGridManager, OnDestroy unregisters it, and Active is saved after the base data.
 */
using UnityEngine;

[RequireComponent(typeof(GridTransform))]
public class InteractiveObject : SerializableDungeonComponent
{
	protected BlockGridManager m_grid;
	protected GridTransform m_gridTransform;
    public bool Active = true;

	private void Awake()
	{
	}

	protected virtual void OnDestroy()
	{
		// m_grid is only set once Start has run, so objects destroyed earlier skip unregistering.
		if (m_grid)
		{
			m_grid.Unregister(m_gridTransform);
		}
	}

	protected void Start()
	{
		m_gridTransform = GetComponent<GridTransform>();
		m_gridTransform.Reset();

		m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
		m_grid.Register(m_gridTransform);
        enabled = false;
	}

	public virtual void OnMouseUpAsButton()
	{

	}

    public virtual void OnPlayerEnter(GameObject player)
    {
    }

    public virtual void OnPlayerEntered(GameObject player)
    {
    }

    public virtual void OnPlayerExited(GameObject player)
    {
    }

    public virtual void OnObjectEnter(GameObject obj)
    {
    }

    public virtual void OnObjectEntered(GameObject obj)
    {
    }

    public virtual void OnObjectExited(GameObject obj)
    {
    }

    public virtual bool Interact(GameObject player)
    {
        return Active;
    }

	public override void ReadXml(System.Xml.XmlReader reader)
	{
		base.ReadXml(reader);

        // Positions the reader on content before the Active value is read.
        reader.MoveToContent();
        Active = reader.Read<bool>();

	}

	public override void WriteXml(System.Xml.XmlWriter writer)
	{
		base.WriteXml(writer);
        writer.Write(Active);
	}
}
