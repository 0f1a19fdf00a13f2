/*
 * One generated map feature: its kind, its tile, and its path distance from the town.
 */
using System;
using System.Xml.Serialization;

public class WorldInterestPoint
{
    public WorldInterestPointType Type;
    public Point Location;
    public int Distance;
}
