using UnityEngine;

/// <summary>
/// Sizes the camera viewport to the largest whole multiple of the game resolution that fits the
/// screen, and centres it with bars around it.
/// </summary>
public class CameraRatioEnforcer : MonoBehaviour {
	public Vector2 Offset;
    private Rect m_originalRect;
    public Rect TargetResolution;

	void Start () {
		// The inspector rect is captured once. SetViewport overwrites camera.rect every frame, so
		// reading it again would compound the scaling.
		m_originalRect = camera.rect;
        SetViewport();
	}
	
	void Update () {
        SetViewport();
	}

    [ContextMenu("Set Viewport")]
    private void SetViewport() {
        // These are integer divisions. On a screen smaller than the game resolution the scale is 0
        // and the viewport has no size.
        int scaX = Screen.width / (int)GameUI.ScreenWidth;
        int scaY = Screen.height / (int)GameUI.ScreenHeight;
        //calibrate the game to the lowest integer value...
        int sca = Mathf.Min(scaX, scaY);
        //get the right scale value for the viewport
        float scaleNumX = (GameUI.ScreenWidth * sca) / Screen.width;
        float scaleNumY = (GameUI.ScreenHeight * sca) / Screen.height;
        //calculate how much the screen is off-centre
        float normX = (1.0f - scaleNumX) * 0.5f;
        float normY = (1.0f - scaleNumY) * 0.5f;
        //make the numbers look pretty so we can see them better on the inspectors
        int i = (int) (normX * Screen.width);
        // Rounds the margin down to an even pixel count, for example 43 px becomes 42.
        i -= i % 2;
        normX = (float) i / (float) Screen.width;
        int j = (int) (normY * Screen.height);
        j -= j % 2;
        normY = (float) j / (float) Screen.height;

        //Apply real ratio and offset, pillarboxing
        normX += m_originalRect.x * scaleNumX + Offset.x;
        normY += m_originalRect.y * scaleNumY + Offset.y;
        // The original rect's size scales the result, so a camera set to half the screen keeps
        // half of the scaled area.
        scaleNumX *= m_originalRect.width;
        scaleNumY *= m_originalRect.height;
        camera.rect = new Rect(normX, normY, scaleNumX, scaleNumY);
    }
}
