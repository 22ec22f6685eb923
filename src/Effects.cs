/*
 * Holds the BloodEffect and Beton prefabs as plain fields, with no logic.
 */
using UnityEngine;

public class Effects : MonoBehaviour
{
    public GameObject BloodEffect;
    public GameObject Beton;
}
