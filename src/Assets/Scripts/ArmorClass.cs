/*
 * Empty asset type whose instances tag armor for class checks and icons.
 */
using UnityEngine;

public class ArmorClass : ScriptableObject {

}
