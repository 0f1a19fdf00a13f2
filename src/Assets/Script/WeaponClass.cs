/*
 * Asset holding the hit and miss battle actions shared by one kind of weapon.
 */
using UnityEngine;

public class WeaponClass : ScriptableObject {
    public BattleAction Attack;
    public BattleAction Miss;
}
