/*
 * Serializable quest built from sub-quest phases, with a CompleteAny flag stored alongside them.
 */
using UnityEngine;
using System;

using System.Xml.Schema;
using System.Xml.Serialization;

#region Misc Quest / Event Support Sub-System
[System.Serializable]
public class MultiPhaseQuestType : QuestType
{
    public bool CompleteAny;

    public QuestType[] Phases;
}
#endregion
