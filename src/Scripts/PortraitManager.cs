/*
 * Keeps one manager that survives scene loads, builds the face generator from the portrait atlas
 * and parts text, and turns the generator's freshly randomised face into portrait settings.
 */
using FaceBlender;
using System.Linq;
using UnityEngine;

public class PortraitManager : MonoBehaviour
{
    public TextureAtlas PortraitTexture;
    public PortraitColor[] SkinColors;
    public PortraitColor[] HairColors;
    public TextAsset PartsList;

    public BlendedFace FaceGenerator;

    public static PortraitManager Instance;

    void Awake()
    {
        // Only the first instance becomes Instance and builds a generator; later ones do neither.
        if (Instance == null)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            FaceGenerator = new BlendedFace(PortraitTexture, PartsList.text);
        }
    }

    /// <summary>
    /// Picks a random atlas entry whose name starts with the type and part; at least one must
    /// match, since ElementAt throws on an empty sequence.
    /// </summary>
    static string ChooseRandomPart(TextureAtlas atlas, string portraitType, string partName)
    {
        string partPrefix = portraitType + "_" + partName;
        var matches = atlas.Entries.Where(te => te.Name.StartsWith(partPrefix));
        int n = MyRandom.Range(0, matches.Count());
        var match = matches.ElementAt(n);
        return match.Name;
    }

    public PortraitSettings CreateSettings(string race)
    {
        // NewFace changes the generator's state, and FaceDescription is read straight after it to
        // capture that face.
        FaceGenerator.NewFace(race);
        FaceParts parts = FaceGenerator.FaceDescription;
        PortraitSettings settings = new PortraitSettings()
        {
            Parts = parts
        };
        return settings;
    }

    public void Print(PortraitSettings settings)
    {
        FaceParts parts = settings.Parts;

        Debug.Log(parts.Race + ", " + parts.Sex + ", " + parts.SkinType);
        foreach (FacePart ptIndex in parts.Parts)
        {
            Debug.Log(ptIndex.Name + " : " + ptIndex.Variation);
        }
    }
}
