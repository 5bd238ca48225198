/*
 * Switches on wireframe drawing for everything the attached camera renders, then switches it off
 * afterwards.
 */
using UnityEngine;

public class SelectBox : MonoBehaviour
{
    void OnPreRender()
    {
        GL.wireframe = true;

    }

    void OnPostRender()
    {
        GL.wireframe = false;
    }
}
