/*
 * Sets its own renderer to the red material at start, and remembers the most recent collider named
 * "Collider Base", "MainBody" or "bodyMain" that enters its trigger. Its other hooks are empty.
 */
using System;
using UnityEngine;

[Serializable]
public class OnTriggerEnterJS : MonoBehaviour
{
    public float MinSpeed;
    public Material RedMaterial;
    public Material GreenMaterial;
    public string Description;
    private Collider LastCollider;
    private float LastDist;
    private OnTriggerEnterJS trig;
    public float AllowedRadius;
    public int TriggerFunction;
    private int FramesInCorrectPosition;

    public OnTriggerEnterJS()
    {
        MinSpeed = 1f;
        Description = string.Empty;
        LastDist = 10000f;
        AllowedRadius = 1f;
    }

    public virtual void Start()
    {
        // This looks up the first OnTriggerEnterJS on the same object, which is normally this
        // component, so RedMaterial is read from it.
        trig = GetComponent(typeof(OnTriggerEnterJS)) as OnTriggerEnterJS;
        GetComponent<Renderer>().sharedMaterial = trig.RedMaterial;
    }

    public virtual void Update()
    {
    }

    public virtual void OnTriggerEnter(Collider other)
    {
        // Names are compared exactly and are case-sensitive. Any other collider is ignored, and
        // LastCollider keeps its earlier value.
        if (other.name == "Collider Base" || other.name == "MainBody" || other.name == "bodyMain") LastCollider = other;
    }

    public virtual void OnTriggerExit(Collider other)
    {
    }

    public virtual void Main()
    {
    }
}
