/*
 * Holds a player's state as plain fields: held weapon, stance flags, camera, ammo pools per weapon
 * class and health, which only HitbyPlayer changes.
 */
using UnityEngine;

public class PlayerBehaviour : MonoBehaviour
{
    public WeaponBase currentWeapon;

    public bool aim;
    public bool crouch;
    public bool grounded;
    public bool switchingWeapons;
    public bool halfSwitchingWeapons;

    public float recoil;
    public float bellyOffset;

    public Transform cam;
    public CameraBehaviour cameraBehaviour;

    public int ARAmmo;
    public int SRAmmo;
    public int SGAmmo;
    public int PSAmmo;
    public int SMGAmmo;

    public float health = 100;

    /// <summary>
    /// Health drops by damage times multiplier, so 25 at a multiplier of 2 takes 50.
    /// </summary>
    public void HitbyPlayer(int viewID, float damage, float multiplier)
    {
        health -= damage * multiplier;
    }
}
