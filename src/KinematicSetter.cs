/*
 * One second after Start, makes the attached Rigidbody kinematic.
 */
using UnityEngine;

public class KinematicSetter : MonoBehaviour
{
    private void Start()
    {
        Invoke("LateStart", 1f);
    }

    private void LateStart() // Wait for a second.
    {
        GetComponent<Rigidbody>().isKinematic = true;
    }



}
