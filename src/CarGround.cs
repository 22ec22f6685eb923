using UnityEngine;

public class CarGround : MonoBehaviour
{
    public bool Slot1;
    public PlayerBehaviour myDriver;

    public float health = 100;

    /// <summary>
    /// Hits on the driver's seat go on to the driver, when there is one.
    /// </summary>
    public void HitbyPlayer(int viewID, float damage, float multiplier)
    {
        if (myDriver)
            myDriver.HitbyPlayer(viewID, damage, multiplier);
    }

    public void CarHitted(int viewID, float damage)
    {
        health -= damage;
    }
}
