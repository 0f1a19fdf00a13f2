/*
 * Before each camera renders the object, turns it to that camera's rotation combined with the
 * local rotation saved in Awake.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Quaternion BaseRotation;

    private void Awake()
    {
        BaseRotation = transform.localRotation;        
    }

    void OnWillRenderObject()
    {
        var cam = Camera.current;
        transform.rotation = cam.transform.rotation * BaseRotation;
    }
}
