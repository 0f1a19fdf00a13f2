/*
 * A serializable pair of gold and crystal amounts with component-wise addition and subtraction,
 * and comparisons that need both amounts to agree.
 */
using System;
using UnityEngine;

[ Serializable ]
public class TownResources
{
	public int Gold;
	public int Crystal;

	/// <summary>
	/// Both amounts must be at least as large, so {5,1} &gt;= {3,2} and {3,2} &gt;= {5,1} are both
	/// false.
	/// </summary>
	public static bool operator>=( TownResources l, TownResources r)
	{
		return (l.Gold >= r.Gold) && (l.Crystal >= r.Crystal);
	}
	
	public static bool operator <=( TownResources l, TownResources r)
	{
		return (l.Gold <= r.Gold) && (l.Crystal <= r.Crystal);
	}

	/// <summary>
	/// Results can be negative; nothing here clamps them.
	/// </summary>
	public static TownResources operator - ( TownResources l, TownResources r)
	{
		return new TownResources { Gold = l.Gold - r.Gold, Crystal = l.Crystal - r.Crystal };
	}

	public static TownResources operator + ( TownResources l, TownResources r)
	{
		return new TownResources { Gold = l.Gold + r.Gold, Crystal = l.Crystal + r.Crystal };
	}

	public string GetTreasureDescription()
	{
		return GameUIEx.GetTreasureDescription(this);
	}
}
