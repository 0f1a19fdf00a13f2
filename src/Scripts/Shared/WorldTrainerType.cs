/*
 * A trainer type with its UI prefab and the skills it offers, each paired with a cost.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TrainerSkill
{
    public Skill Skill;
    public int Cost;
}

public class WorldTrainerType : WorldObjectType
{
    public Transform TrainerUI;
    public List<TrainerSkill> Skills;
}
