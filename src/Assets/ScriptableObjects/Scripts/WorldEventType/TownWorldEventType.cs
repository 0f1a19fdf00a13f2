/// <summary>
/// Settings for a town event: how many towns to pick, and choices whose Town index points into the
/// picked towns, as used by WorldEventType.CreateEvent.
/// </summary>
[System.Serializable]
public class TownEventChoice {
    public int Town;
    public int WinnerAlliance;
    public int LoserAlliance;
}

[System.Serializable]
public class TownWorldEventType : WorldEventType {
    public bool UseMainTown;
    public bool OnlyOwnedTowns;

    public int NumTowns;
    public TownEventChoice[] TownChoices;
}
