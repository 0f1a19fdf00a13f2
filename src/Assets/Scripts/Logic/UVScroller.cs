/*
 * Scrolls the renderer's main texture offset each frame by ScrollRate times frame time, wrapping
 * each axis back by the larger of one and that axis's scale.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour {

	public Vector2 ScrollRate;

	void Update()
	{
		Vector2 offset = renderer.material.mainTextureOffset;
		Vector2 scale = renderer.material.mainTextureScale;
		
		offset += Time.deltaTime * ScrollRate;
		while ( scale.x > 0.0f && offset.x > Mathf.Max( 1.0f, scale.x ) ) offset.x -= Mathf.Max( 1.0f, scale.x );
		while ( scale.y > 0.0f && offset.y > Mathf.Max( 1.0f, scale.y ) ) offset.y -= Mathf.Max( 1.0f, scale.y );

		renderer.material.mainTextureOffset = offset;
	}
}
