/*
 * Extends the world event dialog with town placeholders and alliance changes. Text, title and
 * choice labels have "{Town}" replaced by the world's first town and "{Town1}", "{Town2}" and so
 * on by the entries of Towns. Applying a choice gives the chosen town the winner alliance and
 * every other capturable town the loser alliance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class TownWorldEventUI : WorldEventUI
{
    public List<Town>       Towns;

    protected override void Start()
    {
        // The base sets Text and Title from the event type, so the placeholders are replaced after
        // it runs.
        base.Start();

        Text = FixString(Text);
        Title = FixString(Title);
    }

    private string FixString(string text)
    {
        // "{Town}" includes its closing brace and so never matches inside "{Town1}", leaving the
        // numbered placeholders for the loop.
        text = text.Replace("{Town}", Game.World.Towns.First().Name);
        for (int i = 0; i < Towns.Count; i++) {
            text = text.Replace("{Town" + (i + 1) + "}", Towns[i].Name);
        }
        return text;
    }
    protected override string Formatter(HeaderColumn header, WorldEventChoice choice)
    {
        return FixString(base.Formatter(header, choice));
    }

    protected override void ChoiceMade(WorldEventChoice choice)
    {
        base.ChoiceMade(choice);
        // The base rewrites Text with the response, so the placeholders are replaced again.
        Text = FixString(Text);
    }

    protected override void ApplyChoice(WorldEventChoice choice)
    {
        base.ApplyChoice(choice);

        int i = Array.IndexOf(EventType.Choices, choice);
        TownWorldEventType type = EventType as TownWorldEventType;
        // TownChoices is matched to EventType.Choices by index.
        TownEventChoice tchoice = type.TownChoices[i];

        // Town -1 names no winner; a winner that is not capturable is skipped.
        if (tchoice.Town != -1 && Towns[tchoice.Town] is CapturableTown) {
            CapturableTown town = Towns[tchoice.Town] as CapturableTown;
            town.AdjustAllianceDirect(tchoice.WinnerAlliance);
        }
        foreach (var town in Towns.Select((t, n) => new { town = t, index = n })) {
            // Every other capturable town gets the loser alliance; with Town -1 that is all of
            // them.
            if (tchoice.Town != town.index && town.town is CapturableTown) {
                CapturableTown t = town.town as CapturableTown;
                t.AdjustAllianceDirect(tchoice.LoserAlliance);
            }
        }
    }
}
