/*
 * Trap that spawns its BattleAction prefab at an offset above itself when sprung while armed. Once
 * sprung or disarmed, it switches its children's texture offset to a triggered look.
 */
using UnityEngine;
using System;
using System.Xml;

public class ActionTrap : MovingTrap
{
	public BattleAction Action;
	public Vector3 ActionOffset = new Vector3(0, 0.500f, 0);
	public Vector2 TriggeredTextureOffset;

	protected new void Start()
	{
		base.Start();
	}
	
	protected override void SetState(bool sprung, bool disarmed)
	{
		base.SetState(sprung, disarmed);
		if(sprung && !disarmed)
		{
            Instantiate(Action, transform.position + ActionOffset, Quaternion.identity);
		}
		
		if(sprung || disarmed)
		{
			foreach(Transform t in transform)
			{
				if(null != t.renderer)
					t.renderer.material.mainTextureOffset = TriggeredTextureOffset;
			}
		}
	}
	
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // A trap loaded as sprung is also marked disarmed, so it counts as spent.
        if (Sprung)
        {
            Disarmed = true;
        }
    }
}
