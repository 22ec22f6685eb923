using UnityEngine;

public class ControlObject : MonoBehaviour
{
    public bool hasSilencer;
    public bool hasScope;
    public PlayerBehaviour myManController;

    /// <summary>
    /// Moves the aim back to the weapon sights: the camera goes to the held weapon's AimPos.
    /// </summary>
    public void AimOnWeapon()
    {
        myManController.cam.position = myManController.currentWeapon.AimPos.position;
    }
}
