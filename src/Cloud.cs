using UnityEngine;

public class Cloud : MonoBehaviour
{
	// Update is called once per frame
	void Update () {
        // The target is always 0.75 to the left, and Lerp moves Time.deltaTime of that gap. At a
        // deltaTime of 0.02 that is 0.015 units, about 0.75 units per second.
        Vector3 target = new Vector3(transform.position.x - 0.75f, transform.position.y, transform.position.z);

        transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime);
	}
}
