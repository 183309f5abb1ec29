using UnityEngine;

public class Smoke : MonoBehaviour {
    private float skill_time;

	// Use this for initialization
	void Start () {
        skill_time = Time.time; 
    }
	
	// Update is called once per frame
	void Update () {
        // The cloud lasts 5 s from spawn.
        if (Time.time - skill_time > 5) {
            Destroy(gameObject);
        }
    }
}
