/*
 * Draws the world's staggered diamond tile map and its object layer with immediate-mode GUI into a
 * 320x240 virtual screen, and converts between tile, world and screen coordinates. Tiles, per-tile
 * state and objects all come from Game.World, so a world must exist before Update or OnGUI run.
 * Update animates water by rewriting tile indices in the map itself. OnGUI derives the visible
 * tile range with ScreenToTile and draws each tile through DrawTile, then any object on it. In
 * world space odd rows sit half a tile to the right, and each row sits half a tile height below
 * the previous one.
 */
using UnityEngine;

public class HexTileRenderer : MonoBehaviour {
	public int DrawOrder = 4;
	public float Magnification = 1.0f;

	public float TileW = 32;
	public float TileH = 16;
	public TextureAtlas TileSet;
	public Color32[] TileStateColors;

	public int NumWaterFrames = 12;
	public int m_waterFrame = 0;
	private int m_lastWaterFrame = 0;
	public float WaterSpeed = .2f;
	public bool AnimatedWater = false;

	public Vector2 View;
	public float OffsetY;
	public float HeightY;
	public Vector2 UVOffset;
	public bool DebugViewAll = false;
	
	public TileMap Tiles { get { return Game.World.Tiles; } }
	public WorldObject[,] ObjectLayer { get { return Game.World.ObjectLayer; } }
	public byte[] TileState { get { return Game.World.TileState; } }

	public int Width { get { return Tiles.Width; } }
	public int Height { get { return Tiles.Height; } }

	private void Update() {
		if (AnimatedWater) {
			// Water frames must be contiguous in the atlas, starting at the first water entry.
			// With WaterSpeed 0.2 and 12 frames, at 1.3 seconds this gives 6.
			int waterFrame = (int)(Time.time/WaterSpeed)%NumWaterFrames;
			if (m_waterFrame != waterFrame) {
				int startFrame = TileSet.FindIndex("water3__0000");
				int oldFrame = m_lastWaterFrame + startFrame;
				int newFrame = waterFrame + startFrame;
				for (int y=0;y<Height;y++) {
					for (int x=0;x<Width;x++) {
						// Only tiles showing the previous frame are swapped, so every water tile
						// is assumed to be on the same frame. Frame indices must also fit in a
						// byte.
						if (Tiles[x,y]==oldFrame) {
							Tiles[x,y] = (byte)newFrame;
						}
					}
				}
				m_waterFrame = waterFrame;
				m_lastWaterFrame = m_waterFrame;
			}
		} else {
			// With animation off, tiles are moved from the last drawn frame to m_waterFrame each
			// update, so setting that field picks a still frame.
			int startFrame = TileSet.FindIndex("water3__0000");
			byte oldFrame = (byte)(m_lastWaterFrame + startFrame);
			byte newFrame = (byte)(m_waterFrame + startFrame);
			for (int y=0;y<Height;y++) {
				for (int x=0;x<Width;x++) {
					if (Tiles[x,y]==oldFrame) {
						Tiles[x,y] = newFrame;
					}
				}
			}
			m_lastWaterFrame = m_waterFrame;
		}
	}

	void OnGUI() {
		GUI.depth = DrawOrder;

		GameUI.Setup();
		GameUI.BeginGroup(new Rect(0,0,320,240));

		Vector2 topLeft = ScreenToTile(new Vector2(0, 0));
		Vector2 bottomRight = ScreenToTile(new Vector2(320, 240));

		// The margins widen the range so that partly visible tiles are drawn. Tiles below the
		// bottom edge are padded more because their sprites extend upward.
		var left = (int)Mathf.Clamp(topLeft.x - 2, 0, Width-1);
		var top = (int)Mathf.Clamp(topLeft.y - 2, 0, Height-1);
		var right = (int)Mathf.Clamp(bottomRight.x + 1, 0, Width-1);
		var bottom = (int)Mathf.Clamp(bottomRight.y + 3, 0, Height-1);

		for (var y = top; y <= bottom; ++y) {
			for (var x = left; x <= right; ++x) {
				// Tile state is stored row-major, one byte per tile, and its value indexes
				// TileStateColors.
				GUI.color = TileStateColors[ TileState[ x + Width*y ] ];
				
				if (DebugViewAll) {
					GUI.color = Color.white;
				}
				var tile = Tiles[x, y];
				// Index 0xFF marks an empty cell, and neither a tile nor an object is drawn there.
				if (tile == 0xFF) {
					continue;
				}
				DrawTile(x,y,tile);
				var go = (ObjectLayer != null) ? ObjectLayer[x,y] : null;
				if (go == null) continue;
				go.Draw(this);
			}
		}

		GUI.color = Color.white;

		GameUI.EndGroup();
	}

	public Vector2 ScreenToTile(Vector2 screen) {
		return WorldToTile(ScreenToWorld(screen));
	}

	public Point ScreenToTilePoint(Vector2 screen) {
		Vector2 tile = ScreenToTile(screen);
		return new Point((int)tile.x,(int)tile.y);
	}
	public Vector2 TileToWorld(Point p) { return TileToWorld(p.X,p.Y); }
	public Vector2 TileToWorld(int x, int y) {
		// With TileW 32 and TileH 16, tile (2,3) sits at world (80,24): the odd row adds a 16
		// shift.
		return new Vector2(x * TileW + (y % 2) * TileW*.5f, y * TileH * .5f);
	}

	public Vector2 TileToScreen(Point p) { return TileToScreen(p.X,p.Y); }
	public Vector2 TileToScreen(int x, int y) {
		return WorldToScreen(TileToWorld(x, y));
	}
	
	public Vector2 TileCenterToWorld(Point p) { return TileCenterToWorld(p.X,p.Y); }
	public Vector2 TileCenterToWorld(int x, int y) {
		return TileToWorld(x, y) + new Vector2(TileW, TileH) * .5f;
	}

	public Vector2 TileCenterToScreen(Point p) { return TileCenterToScreen(p.X,p.Y); }
	public Vector2 TileCenterToScreen(int x, int y) {
		return WorldToScreen(TileCenterToWorld(x, y));
	}

	public Vector2 WorldToScreen(Vector2 v) {
		// View is the world point shown at the virtual screen's centre (160,120). With
		// Magnification 2 and View (100,50), world (110,60) maps to (180,140).
		return (v - View)*Magnification + new Vector2(160, 120);
	}

	public Vector2 ScreenToWorld(Vector2 v) {
		v = new Vector2(v.x,v.y);
		v-=new Vector2(160,120);
		v/=Magnification;
		v+=View;
		return v;
	}

	public Vector2 WorldToTile(Vector2 world) {
		float tileW = TileW;
		float tileH = TileH;

		// Starts from the even-row tile whose bounding cell contains the point, then checks which
		// diamond edge the point lies beyond to step into a neighbouring odd-row tile.
		var tileX = Mathf.Floor(world.x / tileW);
		var tileY = Mathf.Floor(world.y / tileH) * 2;

		var tileTopX = tileX * tileW + tileW * .5f;
		var tileTopY = tileY * .5f * tileH + tileH * .5f;

		float relX = (world.x - tileTopX);
		float relY = (tileTopY - world.y);

		float posOffset = (relX + tileW * .5f - relY);

		float ratio = tileH / tileW;
		// Each quadrant around the diamond's centre tests one edge. With 32x16 tiles, world
		// (34,17) starts at tile (1,2) with centre (48,24), relX -14 and relY 7. The offset is -6,
		// which steps to (0,1), whose diamond centre is (32,16).
		if (relX < 0) {
			if (relY > 0) {
				posOffset = ratio * relX + tileH *.5f - relY;
				if (posOffset < 0) {
					tileX -= 1;
					tileY -= 1;
				}
			} else {
				posOffset = -ratio * relX - tileH *.5f - relY;
				if (posOffset > 0) {
					tileX -= 1;
					tileY += 1;
				}
			}
		} else {
			if (relY > 0) {
				posOffset = -ratio * relX + tileH *.5f - relY;
				if (posOffset < 0) {
					tileY -= 1;
				}
			} else {
				posOffset = ratio * relX - tileH *.5f - relY;
				if (posOffset > 0) {
					tileY += 1;
				}
			}
		}

		// Clamping maps points off the map to edge tiles, which keeps the OnGUI range and
		// ScreenToTilePoint inside the arrays.
		tileX = Mathf.Clamp(tileX, 0, Width - 1);
		tileY = Mathf.Clamp(tileY, 0, Height - 1);

		return new Vector2(tileX, tileY);
	}
	
	public void DrawTile(int x, int y, int tile) {
		float tileW = TileW * Magnification;
		float tileH = TileH * Magnification;
		Rect screenRect = new Rect(0, 0, tileW, tileH);
		Vector2 screenPos = TileToScreen(x, y);
		screenRect.x = screenPos.x;
		screenRect.y = screenPos.y;

		TextureAtlasEntry entry = TileSet.Entries[tile];
		Rect uvRect = entry.UvRect;
		Rect spriteRect = screenRect;

		uvRect.height -= UVOffset.y;
		uvRect.width -= UVOffset.x;

		spriteRect.width = entry.Rect.width * Magnification;
		spriteRect.height = entry.Rect.height * Magnification;
		// Sprites taller than a tile are shifted up so their bottom lines up with the tile's cell.
		// A 40-pixel-high entry at magnification 1 with TileH 16 starts 24 pixels above the cell.
		spriteRect.y -= spriteRect.height - tileH;

		GUI.DrawTextureWithTexCoords(spriteRect,TileSet.Texture,uvRect);
	}
}
