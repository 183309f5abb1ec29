/*
 * Each frame, keeps this object at a fixed world offset from its parent, tilted 90 degrees.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {

    void Update () {
        transform.position = transform.parent.position + Vector3.forward * 15f + Vector3.up * 5f;
        transform.rotation = Quaternion.Euler(90f, 0f, 0f);
    }
}
