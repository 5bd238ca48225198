/*
 * Toggles a looping siren sound, together with the renderers of child objects whose name contains
 * "RotationLight". Two inputs drive the toggle: a press on the "_TouchPadSirene" touch pad, or the
 * H key. If the pad isn't found at Start, one retry runs 0.1 seconds later. If that retry also
 * fails, only the H key works. A RotationLight component on such a child scales only while its
 * renderer is enabled, so the toggle also starts and stops that animation.
 */
using System.Collections;
using UnityEngine;

public class SireneSound : MonoBehaviour
{
    public AudioSource sirenesound;

    bool LastFirePress = false;

    GameObject fireTouchPad = null;

    // Use this for initialization
    void Start()
    {
        fireTouchPad = GameObject.Find("_TouchPadSirene");

        if (fireTouchPad == null)
        {
            if (fireTouchPad == null)
                UnityEngine.Debug.Log("SireneSound: Cannot find sirene button 1st time!");

            StartCoroutine(FindSireneButton());
        }

        Debug.LogError("USING OF SIRENE SCRIPT");
    }


    /// <summary>
    /// Runs only once, and a failed lookup leaves fireTouchPad null, which makes Update skip the
    /// touch pad.
    /// </summary>
    IEnumerator FindSireneButton()
    {
        Debug.Log("WaitFindSireneButton");
        yield return new WaitForSeconds(0.1f);

        fireTouchPad = GameObject.Find("_TouchPadSirene");
    }

    void TurnRotationLights(bool Status)
    {
        Debug.Log("!! ! ! ! ! ! TurnRotationLights:" + gameObject.name);

        // GetComponentsInChildren also returns this object's own Transform. Names are matched by
        // substring, so "RotationLight_2" matches too.
        Transform[] objects = GetComponentsInChildren<Transform>();

        if (objects != null)
        {
            foreach (Transform child in objects)
            {
                if (child != null)
                {
                    if (child.name.IndexOf("RotationLight") >= 0)
                    {
                        Debug.Log("Found object with name " + child.name + "  set to status " + Status);
                        child.GetComponent<Renderer>().enabled = Status;
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (fireTouchPad != null)
        {
            // Toggles only on the frame the finger goes down, because LastFirePress keeps the
            // previous frame's state. Holding the pad does not toggle it again.
            if (!LastFirePress && fireTouchPad.GetComponent<Joystick>().IsFingerDown)
            {
                if (!sirenesound.isPlaying)
                {
                    sirenesound.loop = true;
                    sirenesound.Play();

                    TurnRotationLights(true);
                }
                else
                {
                    sirenesound.Stop();

                    TurnRotationLights(false);
                }
            }
            LastFirePress = fireTouchPad.GetComponent<Joystick>().IsFingerDown;
        }
        // GetKeyDown is true only on the frame the key is pressed, so each press toggles once.
        if (Input.GetKeyDown(KeyCode.H))
        {
            if (!sirenesound.isPlaying)
            {
                sirenesound.loop = true;
                sirenesound.Play();
                TurnRotationLights(true);
            }
            else
            {
                sirenesound.Stop();
                TurnRotationLights(false);
            }
        }
    }
}
