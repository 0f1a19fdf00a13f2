/// <summary>
/// A character's portrait: the face parts it is composed of.
/// </summary>
public class PortraitSettings
{
    public FaceBlender.FaceParts Parts;
}
