namespace FaceBlender
{
    /// <summary>
    /// One part of a face (e.g. Hair) and the variation of its art that the face shows.
    /// </summary>
    public class FacePart
    {
        public string Name;
        public string Variation;
    }
}
