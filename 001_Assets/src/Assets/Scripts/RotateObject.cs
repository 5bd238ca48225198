/*
 * Spins its object about the local Y axis at speed degrees per second, independent of frame rate.
 */
using System;
using UnityEngine;

[Serializable]
public class RotateObject : MonoBehaviour
{
    public float speed;

    public RotateObject()
    {
        speed = 5f;
    }

    public virtual void Update()
    {
        // For example, with speed 5 and a frame time of 0.02 s, the object turns 0.1 degrees.
        transform.Rotate(0f, speed * Time.deltaTime, 0f);
    }

    public virtual void Main()
    {
    }
}
