/*
 * A one-off smoke ring burst placed in a scene (poster smacks, approach circles, the poster quest's
 * finish). Play starts every SmokeRingShaderInstance and particle system under it, as a pooled
 * SmokeRing does, without moving it.
 */
using UnityEngine;

public class SmokeRingController : MonoBehaviour {
	public void Play() {
		foreach (SmokeRingShaderInstance ring in GetComponentsInChildren<SmokeRingShaderInstance>()) {
			ring.Play();
		}
		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
			p.Play();
		}
	}
}
