/*
 * Holds a draw order and background texture; Unity adds a TownUI alongside it.
 */
using UnityEngine;

[RequireComponent(typeof(TownUI))]
public class TownRenderer : MonoBehaviour
{
    public int DrawOrder;
    public Texture Background;
}
