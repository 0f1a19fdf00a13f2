/*
 * Builds 40x40 character portraits by layering atlas sub-images onto a cleared bitmap, either as
 * drawn or recoloured through a gradient picked per colour set, and caches images loaded from disk
 * in a static dictionary keyed by file name. GeneratePortrait drives the work: a named custom
 * image is served from the cache, or a coroutine starts loading it and null is returned until a
 * later call finds it cached. Otherwise each face part is looked up and composited in list order,
 * so later parts cover earlier ones. The Copy and Composite helpers share one row-flipping scheme
 * for reading atlas rectangles.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;

public class PortraitGenerator
{
    /// <summary>
    /// Shared by every call and never cleared; LoadTexture fills it and GeneratePortrait reads it.
    /// </summary>
    static Dictionary<string, Texture2D> s_portraits = new Dictionary<string, Texture2D>();

    static float Intensity(Color c)
    {
        return c.linear.grayscale;
    }

    /// <summary>
    /// Color.Lerp clamps v to 0..1, so v = 0 gives c0 and v = 1 gives c1.
    /// </summary>
    static Color Blend(Color c0, Color c1, float v)
    {
        return Color.Lerp(c0, c1, v);
    }


    /// <summary>
    /// Straight-alpha "over": src covers dst by its own alpha, and the result keeps the larger
    /// alpha. Example: src (1, 0, 0, 0.25) over dst (0, 0, 1, 1) gives r = 0.25, b = 0.75, a = 1.
    /// </summary>
    static Color Blend(Color src, Color dst)
    {
        float srcRed = src.r, srcGreen = src.g, srcBlue = src.b, srcAlpha = src.a;
        float dstRed = dst.r, dstGreen = dst.g, dstBlue = dst.b, dstAlpha = dst.a;
        float outRed = (srcRed * srcAlpha) + (1 - srcAlpha) * dstRed;
        float outGreen = (srcGreen * srcAlpha) + (1 - srcAlpha) * dstGreen;
        float outBlue = (srcBlue * srcAlpha) + (1 - srcAlpha) * dstBlue;
        float outAlpha = Mathf.Max(srcAlpha, dstAlpha);
        return new Color(outRed, outGreen, outBlue, outAlpha);
    }

    /// <summary>
    /// Copies a block the size of dst from src, starting at the entry rectangle's corner; the
    /// rectangle's own width and height are not used. Rect.y counts rows from the top of src while
    /// GetPixel counts from the bottom, hence the flip: with src 256 high and Rect.y = 40, sy =
    /// 215, and y = 0 reads row 215 and writes dst row 39, so the block stays upright.
    /// </summary>
    static void Copy(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int sy = src.height - 1 - (int)(entry.Rect.y);
        int sx = (int)(entry.Rect.x);

        for (int y = 0; y < dst.height; ++y)
        {
            for (int x = 0; x < dst.width; ++x)
            {
                int srcX = sx + x;
                int srcY = sy - y;
                Color srcClr = src.GetPixel(srcX, srcY);
                dst.SetPixel(x, dst.height - 1 - y, srcClr);
            }
        }
    }

    delegate Color ColorTransform(Color srcClr);

    /// <summary>
    /// Same walk as the plain Copy, passing each source pixel through Transform and overwriting dst
    /// without blending.
    /// </summary>
    static void Copy(Texture2D dst, TextureAtlasEntry entry, Texture2D src, ColorTransform Transform)
    {
        int sy = src.height - 1 - (int)(entry.Rect.y);
        int sx = (int)(entry.Rect.x);

        for (int y = 0; y < dst.height; ++y)
        {
            for (int x = 0; x < dst.width; ++x)
            {
                int srcX = sx + x;
                int srcY = sy - y;
                Color srcClr = src.GetPixel(srcX, srcY);
                Color dstClr = Transform(srcClr);
                dst.SetPixel(x, dst.height - 1 - y, dstClr);
            }
        }
    }

    /// <summary>
    /// Recolours each source pixel, then lays it over what dst already holds with the alpha blend,
    /// so fully transparent source pixels leave dst unchanged.
    /// </summary>
    static void Composite(Texture2D dst, TextureAtlasEntry entry, Texture2D src, ColorTransform Transform)
    {
        int sy = src.height - 1 - (int)(entry.Rect.y);
        int sx = (int)(entry.Rect.x);

        for (int y = 0; y < dst.height; ++y)
        {
            for (int x = 0; x < dst.width; ++x)
            {
                int srcX = sx + x;
                int srcY = sy - y;
                Color srcClr = src.GetPixel(srcX, srcY);
                Color recolor = Transform(srcClr);
                Color newClr = Blend(recolor, dst.GetPixel(x, dst.height - 1 - y));
                dst.SetPixel(x, dst.height - 1 - y, newClr);
            }
        }
    }

    static void Composite(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int sy = src.height - 1 - (int)(entry.Rect.y);
        int sx = (int)(entry.Rect.x);

        for (int y = 0; y < dst.height; ++y)
        {
            for (int x = 0; x < dst.width; ++x)
            {
                int srcX = sx + x;
                int srcY = sy - y;
                Color srcClr = src.GetPixel(srcX, srcY);
                Color newClr = Blend(srcClr, dst.GetPixel(x, dst.height - 1 - y));
                dst.SetPixel(x, dst.height - 1 - y, newClr);
            }
        }
    }

    /// <summary>
    /// Reverse order of Composite: the existing dst pixel is laid over the atlas pixel, so the
    /// atlas shows only where dst is not fully opaque.
    /// </summary>
    static void CompositeInv(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int sy = src.height - 1 - (int)(entry.Rect.y);
        int sx = (int)(entry.Rect.x);

        for (int y = 0; y < dst.height; ++y)
        {
            for (int x = 0; x < dst.width; ++x)
            {
                int srcX = sx + x;
                int srcY = sy - y;
                Color srcClr = src.GetPixel(srcX, srcY);
                Color dstClr = dst.GetPixel(x, dst.height - 1 - y);
                Color newClr = Blend(dstClr, srcClr);
                dst.SetPixel(x, dst.height - 1 - y, newClr);
            }
        }
    }

    /// <summary>
    /// Looks up "BG_" plus the class name and falls back to the fighter background with a warning;
    /// the result is whatever that fallback lookup returns.
    /// </summary>
    public static TextureAtlasEntry GetBackground(CharacterClass c)
    {
        string textureName = "BG_" + c.Name;
        TextureAtlasEntry entry = GameUI.PortraitAtlas.FindEntry(textureName);
        if (entry == null)
        {
            Debug.LogWarning("Background not found: " + textureName);
            entry = GameUI.PortraitAtlas.FindEntry("BG_Fighter");
        }
        return entry;
    }

    /// <summary>
    /// Coroutine; the relative path is resolved against the process's current directory, and the
    /// yield waits for the WWW request to finish before the texture is read and cached under the
    /// name it was requested by.
    /// </summary>
    static IEnumerator LoadTexture(string textureName)
    {
        string url = "file://" + Path.GetFullPath("Portraits/" + textureName);
        WWW tex = new WWW(url);
        yield return tex;

        Texture2D texture = tex.texture;
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;
        s_portraits[textureName] = texture;
    }

    public static Texture2D GeneratePortrait(PortraitSettings settings)
    {
        // A custom image replaces generation entirely; the first request starts a load and returns
        // null, so callers must ask again once the coroutine has cached it.
        if (string.Empty != settings.Parts.Custom)
        {
            Texture2D existing;
            if (!s_portraits.TryGetValue(settings.Parts.Custom, out existing))
            {
                FlowController.RunCoroutine(LoadTexture(settings.Parts.Custom));
                return null;
            }
            return existing;
        }

        Texture2D bmp = new Texture2D(40,40, TextureFormat.ARGB32, false, false);
        bmp.wrapMode = TextureWrapMode.Clamp;
        bmp.filterMode = FilterMode.Point;

        Color transparent = new Color(0, 0, 0, 0);

        // A new texture's pixels are not guaranteed to be clear, so every pixel is set transparent
        // before parts are layered.
        for (int y = 0; y < bmp.height; ++y)
        {
            for (int x = 0; x < bmp.width; ++x)
            {
                bmp.SetPixel(x, y, transparent);
            }
        }

        FaceBlender.BlendedFace.Sex faceSex = PortraitManager.Instance.FaceGenerator.GetSex(settings.Parts);
        Dictionary<string, FaceBlender.ColorGradient> faceColors = new Dictionary<string,FaceBlender.ColorGradient>();

        // Maps each colour set name to the gradient this face uses, via the stored index into that
        // set's colour list.
        foreach (string clrSet in settings.Parts.Colors.Keys)
        {
            faceColors[clrSet] = PortraitManager.Instance.FaceGenerator.ColorSets[clrSet].Colors[settings.Parts.Colors[clrSet]];
        }

        TextureAtlas atlas = GameUI.PortraitAtlas;

        // Atlas part names take the form Race_Sex_Name_Variation.
        string partPrefix = settings.Parts.Race + "_" + settings.Parts.Sex + "_";

        foreach (FaceBlender.FacePart pt in settings.Parts.Parts)
        {
            string ptIndex = partPrefix +pt.Name + "_" + pt.Variation;
            TextureAtlasEntry part = atlas.FindEntry(ptIndex);
            // The entry drawn is the one held in the face generator's part table; a name absent
            // there is skipped with a warning instead of stopping the portrait.
            if (!PortraitManager.Instance.FaceGenerator.Parts.TryGetValue(ptIndex, out part))
            {
                Debug.LogWarning("Missing part " + ptIndex);
                continue;
            }

            FaceBlender.BlendedFace.PartSet pset = faceSex.Parts[pt.Name];
            if (pset.HasColor)
            {
                FaceBlender.ColorGradient gradient = faceColors[pset.ColorSet];
                // The red channel is the lookup position in the gradient, and the source alpha is
                // kept so the part's shape and soft edges survive the recolour.
                Composite(bmp, part, atlas.Texture, (Color clr) => {
                    float intensity = clr.r;
                    Color adjusted = gradient.GetColor(intensity);
                    adjusted.a = clr.a;
                    return adjusted;
                });
            }
            else
            {
                Composite(bmp, part, atlas.Texture);
            }
        }

        // SetPixel changes only the CPU copy; Apply uploads the changes so the texture can be
        // drawn.
        bmp.Apply();

        return bmp;
    }

    /// <summary>
    /// Compares RGB only, with exact float equality; alpha is ignored.
    /// </summary>
    static bool ColorEqual(Color c0, Color c1)
    {
        return c0.r == c1.r &&
            c0.g == c1.g &&
            c0.b == c1.b;
    }

    /// <summary>
    /// Turns fully transparent pixels black when a left, right, upper or lower neighbour is visible
    /// and not black, giving a one-pixel dark border. Neighbours are read from a snapshot taken
    /// before any change, so new black pixels do not spread the outline further; the caller must
    /// Apply afterwards.
    /// </summary>
    static Texture2D Outline(Texture2D bmp)
    {
        //Hack: decide color outline based on surrounding pixel color
        Color[] colors = bmp.GetPixels();

        for (int y = 0; y < bmp.height; ++y)
        {
            for (int x = 0; x < bmp.width; ++x)
            {
                Color clr = colors[x + y * bmp.width];
                if (clr.a == 0)
                {
                    bool foundOutline = false;
                    for (int i = 0; i < 2; ++i)
                    {
                        // i = 0 tests x + 1 and i = 1 tests x - 1; neighbours off the image are
                        // skipped.
                        int lx = x + 1 - 2 * i;
                        if (lx < 0 || lx >= bmp.width)
                            continue;
                        Color other = colors[lx + y * bmp.width];
                        if (other.a > 0 && !ColorEqual(other, Color.black))
                        {
                            foundOutline = true;
                            break;
                        }
                    }

                    for (int i = 0; i < 2; ++i)
                    {
                        int ly = y + 1 - 2 * i;
                        if (ly < 0 || ly >= bmp.height)
                            continue;
                        Color other = colors[x + ly * bmp.width];
                        if (other.a > 0 && !ColorEqual(other, Color.black))
                        {
                            foundOutline = true;
                            break;
                        }
                    }

                    if (foundOutline)
                    {
                        clr = Color.black;
                        bmp.SetPixel(x, y, clr);
                    }
                }
            }
        }

        return bmp;
    }
}
