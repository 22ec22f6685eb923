/*
 * Plain data with no logic: two aim flags and the AimLooker transform.
 */
using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    public bool AimOnce;
    public bool autoAim;
    public Transform AimLooker;
}
