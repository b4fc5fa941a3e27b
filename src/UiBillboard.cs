/*
 * Turns the object each frame to face along the main camera's forward direction.
 */
using UnityEngine;

public class UiBillboard : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	void LateUpdate () {
        transform.rotation = Quaternion.LookRotation((Camera.main.transform.forward), transform.up);
	}
}
