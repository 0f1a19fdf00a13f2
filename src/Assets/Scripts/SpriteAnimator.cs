using UnityEngine;

/// <summary>
/// State of a sprite animation - e.g.
/// animation[front/side/rear], texture, time played, frame.
/// </summary>
class SpriteAnimationState
{
	public float Time;
	public int Frame;
	public AnimatedTextureAtlas Texture;
	public TextureAnimationEntry[] Animation;
	public TextureAnimationEntry[] Next;
}

/// <summary>
/// Sprite Animator component.
/// </summary>
public class SpriteAnimator : MonoBehaviour
{
	/// <summary>
	/// The palette set.
	/// </summary>
	public PaletteSet Palette;
	
	/// <summary>
	/// The name of the image set for this animator.
	/// </summary>
	public string CurrentImageSet;
	
	/// <summary>
	/// The name of the palette for this animator.
	/// </summary>
	public string CurrentPalette;
	
	/// <summary>
	/// The index of the current paletter.
	/// </summary>
	public int CurrentPaletteIndex;
	
	/// <summary>
	/// The texture atlas for the current image set.
	/// </summary>
	public AnimatedTextureAtlas Texture;
	
	/// <summary>
	/// Front based idle animation.
	/// </summary>
	private TextureAnimationEntry m_default0;	
	
	/// <summary>
	/// Side based idle animation.
	/// </summary>
	private TextureAnimationEntry m_default1;
	
	/// <summary>
	/// Rear based idle animation.
	/// </summary>
	private TextureAnimationEntry m_default2;
	
	private SpriteAnimationState m_current;
	
	/// <summary>
	/// Index into the three-entry Animation arrays (front, side, rear), copied from
	/// MonsterController.Direction, so it must stay within 0..2.
	/// </summary>
	private int m_direction;
	private bool m_flip;
	
	/// <summary>
	/// Name of the front based animation prefix.
	/// </summary>
	public string PrefixFront = string.Empty;
	
	/// <summary>
	/// Name of the side based animation prefix.
	/// </summary>
	public string PrefixSide = string.Empty;
	
	/// <summary>
	/// Name of the rear based animation prefix.
	/// </summary>
	public string PrefixRear = string.Empty;
	
	/// <summary>
	/// The playback speed of the animation.
	/// </summary>
	public float PlaybackSpeed = 1.0f;
	
	/// <summary>
	/// The animation name played from the context menu.
	/// </summary>
	public string TestAnimation;
	
	void Start()
	{
		// Load first front/side/rear animations (idle)
		m_default0 = Texture.FindAnimation(PrefixFront + "idle") ?? Texture.Animations[0];
		m_default1 = Texture.FindAnimation(PrefixSide + "idle") ?? Texture.Animations[0];
		m_default2 = Texture.FindAnimation(PrefixRear + "idle") ?? Texture.Animations[0];
		
		// Setting current animation
		m_current = new SpriteAnimationState() {
			Time = m_default0.FrameRate * MyRandom.Value,
			Texture = Texture,
			Animation = new TextureAnimationEntry[] { m_default0, m_default1, m_default2 }
		};
		
		// Load palette
		if(null != Palette) {
			// An unknown palette name is logged and falls back to entry 0, so Palettes needs at
			// least one entry.
			CurrentPaletteIndex = Palette.Palettes.FindIndex(p => p.Name == CurrentPalette);
			if(CurrentPaletteIndex == -1) {
				Debug.LogWarning("INVALID PALETTE " + CurrentPalette);
				CurrentPaletteIndex = 0;
			}	
		}
		UpdateMaterials(m_current);
	}
	
	void Update()
	{
		// Forward time
		m_current.Time += Time.deltaTime * PlaybackSpeed;
		// All refresh reasons are gathered so UpdateMaterials runs at most once per frame, because
		// it walks every child renderer.
		bool forceUpdate = false;
		
		// Frame timing below comes from the front variant, so the side and rear variants are
		// expected to share its frame rate and frame count.
		if(m_current.Time > m_current.Animation[m_direction].Length) {
			// End of animation - play next animation
			NextAnimation(m_current.Time - m_current.Animation[m_direction].Length);
			forceUpdate = true;
		} else {
			// Check if we have a new frame to display
			int frameId = Mathf.FloorToInt(m_current.Time / m_current.Animation[0].FrameRate);
			frameId = Mathf.Clamp(frameId, 0, m_current.Animation[0].NumFrames - 1);
			
			if(frameId != m_current.Frame) {
				forceUpdate = true;
				m_current.Frame = frameId;
			}
		}
		
		// Check camera direction, and flip setting
		MonsterController controller = GetComponent<MonsterController>();
		if(null != controller) {
			if(m_direction != controller.Direction || m_flip != controller.Flipped) {
				forceUpdate = true;

				m_direction = controller.Direction;
				m_flip = controller.Flipped;
			}
		}
			
		if(forceUpdate) {
			UpdateMaterials(m_current);
		}
	}
	
	/// <summary>
	/// Frame is clamped against the current direction's frame list before lookup, because Update
	/// derives it from the front variant.
	/// </summary>
	private void UpdateMaterials(SpriteAnimationState state)
	{
		// Get renderer child components that need texture manipulating
		MeshRenderer[] rend = gameObject.GetComponentsInChildren<MeshRenderer>();
		
		// Get UvOffset
		state.Frame = Mathf.Clamp(state.Frame, 0, state.Animation[m_direction].Frames.Length - 1);
		TextureAtlasEntry entry = Texture.Entries[state.Animation[m_direction].Frames[state.Frame]];
		// Half a texel in U and minus half in V; for example, a 512-wide texture gives 0.5 / 512,
		// about 0.00098.
		Vector2 offset = new Vector2(0.5f / Texture.Texture.width, -0.5f / Texture.Texture.height);
		
		// Apply
		foreach(MeshRenderer renderer in rend) {
			// Abs is taken first, so repeated calls set the sign rather than toggling it.
			if(m_flip) {
				// Inverts X scale
				renderer.transform.localScale = new Vector3(-Mathf.Abs(renderer.transform.localScale.x), renderer.transform.localScale.y, renderer.transform.localScale.z);
			} else {
				// Removes X scale inversion
				renderer.transform.localScale = new Vector3(Mathf.Abs(renderer.transform.localScale.x), renderer.transform.localScale.y, renderer.transform.localScale.z);
			}
			
			// In Unity, renderer.materials returns per-renderer instances, so these UV and texture
			// changes do not reach other objects sharing the material.
			foreach(Material m in renderer.materials) {
				// Apply uv offset
				m.mainTextureScale = new Vector2(entry.UvRect.width, entry.UvRect.height);
				m.mainTextureOffset = new Vector2(entry.UvRect.x, entry.UvRect.y) + offset;
				
				if(null != Palette) {
					m.SetTexture("_MainTex", Palette.Animations.Texture);
					m.SetTexture("_MaskTex", Palette.Masks.Texture);
					m.SetTexture("_PaletteTex", Palette.Palette);
					
					// For example, a palette texture 16 high with UV 0.5 gives y = 0.5 - 0.0625 =
					// 0.4375.
					Vector4 entryUv = new Vector4(0.5f / Palette.Palette.width,
						Palette.Palettes[CurrentPaletteIndex].UV - 1.0f / Palette.Palette.height,
						0f, 0f);
					
					m.SetVector("_PaletteEntry", entryUv);
				} else {
					m.mainTexture = Texture.Texture;
				}
			}
		}
	}
	
	/// <summary>
	/// Next is not carried into the new state, so a queued animation plays once and then playback
	/// returns to the idle defaults.
	/// </summary>
	private void NextAnimation(float startTime)
	{
		TextureAnimationEntry nextState0 = m_default0;
		TextureAnimationEntry nextState1 = m_default1;
		TextureAnimationEntry nextState2 = m_default2;
		
		// set next animation
		if(m_current.Next != null) {
			nextState0 = m_current.Next[0];
			nextState1 = m_current.Next[1];
			nextState2 = m_current.Next[2];
		}
		
		SpriteAnimationState newState = new SpriteAnimationState() {
			Animation = new TextureAnimationEntry[] { nextState0, nextState1, nextState2 },
			Texture = Texture
		};
		
		// A queued animation starts at time 0 and frame 0; only the idle fallback keeps the
		// overshoot.
		if(null == m_current.Next) {
			newState.Time = startTime;
			newState.Frame = Mathf.FloorToInt(startTime / newState.Animation[0].FrameRate);
		}
		
		m_current = newState;		
	}

	/// <summary>
	/// A non-directional action uses the front animation for all three directions, and the new
	/// state restarts at time 0.
	/// </summary>
	public void PlayAnimation(string action, bool directional)
	{
		TextureAnimationEntry a, b, c;
		if(directional) {
			a = Texture.FindAnimation(PrefixFront + action);
			b = Texture.FindAnimation(PrefixSide + action);
			c = Texture.FindAnimation(PrefixRear + action);
		} else {
			a = Texture.FindAnimation(PrefixFront + action);
			b = a;
			c = a;
		}
		
		// If any direction lacks the action, nothing changes and the current animation keeps
		// playing.
		if(null != a && null != b && null != c) {		
			SpriteAnimationState state = new SpriteAnimationState() {
				Animation = new TextureAnimationEntry[] { a, b, c },
				Texture = Texture
			};
			
			m_current = state;
			
			UpdateMaterials(m_current);
		}
	}
	
	[ContextMenu("Play Animation")]
	public void Play()
	{
		// The palette is looked up again so an edited CurrentPalette takes effect without
		// restarting.
		if(null != Palette) {
			CurrentPaletteIndex = Palette.Palettes.FindIndex(p => p.Name == CurrentPalette);
			if(CurrentPaletteIndex == -1) {
				Debug.LogWarning("INVALID PALETTE " + CurrentPalette);
				CurrentPaletteIndex = 0;
			}	
		}
		PlayAnimation(TestAnimation, false);
	}
	
	[ContextMenu("Update")]
	public void RefreshMaterials()
	{
		UpdateMaterials(m_current);
	}
}
