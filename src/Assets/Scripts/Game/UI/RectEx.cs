using UnityEngine;

public static class RectEx
{
  /// <summary>
  /// The smallest rect that holds both rects.
  /// </summary>
  public static Rect Union(Rect a, Rect b)
  {
    float x = Mathf.Min(a.x, b.x);
    float y = Mathf.Min(a.y, b.y);
    return new Rect(x, y, Mathf.Max(a.xMax, b.xMax) - x, Mathf.Max(a.yMax, b.yMax) - y);
  }

  /// <summary>
  /// Moves the top and bottom edges in by amount each; a negative amount grows the rect.
  /// </summary>
  public static Rect ShrinkHeight(Rect rect, float amount)
  {
    return new Rect(rect.x, rect.y + amount, rect.width, rect.height - 2 * amount);
  }
}
