using UnityEngine;

public class RotationLight : MonoBehaviour {
    public float minsize;
    float sc = 0.1f;  // Начальный размер
    float step = 0.1f; // Шаг прибавления

    public float onoffspeed = 0.02f;  // скорость
    public float maxsize = 1;  // Макс размер
    public float startsize = 1; // нач размер

    public bool OnOffSwitch = true;

    // Use this for initialization
    void Start () {
        step = onoffspeed;
        sc = startsize;
    }
	
	// Update is called once per frame
	void Update () {

        // Pulses only while the renderer is on. SireneSound toggles it, and the size freezes while
        // it is off.
        if (GetComponent<Renderer>().enabled)
        {
            // Scaled by deltaTime * 100, so onoffspeed 0.02 changes the size by 2 units per
            // second.
            sc += step * Time.deltaTime * 100; // расчет размера

            if (sc >= maxsize)
            {
                step = -onoffspeed; // меняем направление на обратное если привысили макс
            }

            if (sc <= minsize)
            {
                step = onoffspeed; // меняем направление на обратное если меньше мин
            }

            transform.localScale = new Vector3(sc, sc, sc); 
        }
    }
}
