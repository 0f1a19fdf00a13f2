/*
 * Serializable holder for a dungeon's log messages.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class DungeonHistory
{
	public List<LogMessage> Messages = new List<LogMessage>();
}
