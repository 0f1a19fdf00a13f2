/*
 * Keeps an object's grid cell and facing, converting facings to and from Unity rotations and grid
 * steps. Reset, which also runs on Awake, takes world X and Z as grid X and Y and snaps the
 * rotation to a facing. XML stores both values after the base data.
 */
using UnityEngine;
using System.Xml;

public class GridTransform : SerializableDungeonComponent
{
	public static Quaternion DirectionToQuaternion(GridDirection dir)
    {
        switch (dir)
        {
            case GridDirection.North: return Quaternion.Euler(new Vector3(0, 0, 0));
            case GridDirection.East: return Quaternion.Euler(new Vector3(0, 90, 0));
            case GridDirection.South: return Quaternion.Euler(new Vector3(0, 180, 0));
            case GridDirection.West: return Quaternion.Euler(new Vector3(0, 270, 0));
        }
        return Quaternion.Euler(new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Compares the rotated forward vector with the axes: a dot with forward above 0.5 is North,
    /// below -0.5 is South, and otherwise its sign against right picks East or West. A 45-degree
    /// yaw gives about 0.71, so North.
    /// </summary>
    public static GridDirection QuaternionToDirection(Quaternion q)
    {
        Vector3 f = q * Vector3.forward;

        float d = Vector3.Dot(f, Vector3.forward);
        if (d > 0.5f)
            return GridDirection.North;
        else if (d < -0.5f)
            return GridDirection.South;

        float e = Vector3.Dot(f, Vector3.right);
        if (e > 0.0f)
            return GridDirection.East;
        else
            return GridDirection.West;
    }
	
	/// <summary>
	/// X is checked before Y, so (1, 1) gives East and (0, 0) falls through to South.
	/// </summary>
	public static GridDirection PointToDirection(Point p)
	{
		if(p.X > 0)
			return GridDirection.East;
		else if(p.X< 0)
			return GridDirection.West;
		else if(p.Y> 0)
			return GridDirection.North;
		else
			return GridDirection.South;
	}
	
	public static Point DirectionToPoint(GridDirection dir)
	{
		switch(dir)
		{
			case GridDirection.East:  default:
				return new Point(1, 0);
			case GridDirection.West:
				return new Point(-1, 0);
			case GridDirection.South: 
				return new Point(0, -1);
			case GridDirection.North: 
				return new Point(0, 1);
		}
	}
	
	public Point Position;
	public GridDirection Direction;
	public bool InteractiveOnlyCollision;
	public bool MonsterCannotEnter;
	
	public Quaternion Rotation 
	{ 
		get { return DirectionToQuaternion(Direction);}
		set { Direction = QuaternionToDirection(value);}
	}
	
	
	public void Reset()
	{
		// The int cast truncates toward zero: 2.9 gives 2 and -0.5 gives 0.
		Position.X = (int)transform.position.x;
		Position.Y = (int)transform.position.z;

		Direction = QuaternionToDirection(transform.rotation);
	}
	
	void Awake()
	{
		Reset();
	}
	
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		
		// Reads must follow the same order as WriteXml's writes.
		Position = reader.Read<Point>();
		Direction = reader.Read<GridDirection>();
	}
	
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		
		writer.Write<Point>(Position);
		writer.Write<GridDirection>(Direction);
	}
}
