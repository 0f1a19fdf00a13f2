/*
 * Settings for a recruit event: how many heroes to generate, their level offset and spread, price
 * handling, per-choice recruit or volunteer flags, and the class list, all read by
 * WorldEventType.CreateEvent and RecruitWorldEventUI.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class RecruitEventChoice {
    public bool Recruit;
    public bool Volunteer;
}

[System.Serializable]
public class RecruitWorldEventType : WorldEventType {
    public UIDialog RecruitUI;
    public int NumHeroes;

    public int LevelAdjustment;
    public int LevelAdjustmentVariation;

    public bool StatsHidden;
    public float CostVariance;
    public int CostAdjustment;

    public RecruitEventChoice[] RecruitChoices;
    public List<CharacterClass> Classes;
}
