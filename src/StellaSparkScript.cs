/*
 * Spins its object around the z axis at a speed picked once at Start, between 40 and 60 degrees
 * per second, scaled by frame time.
 */
using UnityEngine;

internal class StellaSparkScript : MonoBehaviour {
	private float mSpeed = 50;

	void Start () {
		mSpeed = Random.Range(40.0f, 60.0f);
	}
	
	void Update () {
		transform.Rotate(0.0f, 0.0f, Time.deltaTime * mSpeed);
	}
}
