/*
 * Forces a fixed world rotation every frame, cancelling parent rotation.
 */
using UnityEngine;

public class KeepOrientation : MonoBehaviour
{
    public Quaternion rotation = Quaternion.Euler(Vector3.zero);

    void Start()
    {
        
    }
        
    void Update()
    {
        transform.rotation = rotation;
    }
}
