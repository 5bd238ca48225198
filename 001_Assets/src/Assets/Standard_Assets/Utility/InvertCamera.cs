/*
 * Mirrors the camera's image left to right by flipping the projection's x axis before each cull.
 * It also reverses backface culling during its own render so mirrored geometry still shows.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(Camera))]
public class InvertCamera : MonoBehaviour
{
    public InvertCamera()
    {
    }

    public virtual void Start()
    {
        Debug.Log("&&&&&&& START INVERT CAM&&&");
    }

    public virtual void OnPreCull()
    {
        // Resetting first makes the flip apply to the default projection each frame. Without it,
        // the flips would compound and cancel every other frame.
        GetComponent<Camera>().ResetWorldToCameraMatrix();
        GetComponent<Camera>().ResetProjectionMatrix();
        GetComponent<Camera>().projectionMatrix = GetComponent<Camera>().projectionMatrix * Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
    }

    public virtual void OnPreRender()
    {
        // Mirroring reverses triangle winding, so front faces would otherwise be culled.
        GL.SetRevertBackfacing(true);
    }

    public virtual void OnPostRender()
    {
        // This restores normal culling for any later rendering.
        GL.SetRevertBackfacing(false);
    }

    public virtual void Main()
    {
    }
}
