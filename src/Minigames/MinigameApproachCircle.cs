/*
 * Draws a beat cue synced to FMOD downbeats: the shrinking circle scales from 3 to 1 as downbeat
 * progress runs from 0 to 1, and the static circle fades toward 0.45 alpha, returning to full with
 * a smoke burst on each downbeat while enabled.
 */
using UnityEngine;
using Audio;

namespace Minigames
{
	public class MinigameApproachCircle : MonoBehaviour
	{
		public SpriteRenderer staticCircle;
		public SpriteRenderer shrinkingCircle;
		public SmokeRingController burst;

		private Color staticCircleInitColor;
		private float staticCircleAlpha;

		private void OnEnable()
		{
			FMODEventController.OnDownbeat += OnDownbeat;
		}

		private void OnDisable()
		{
			FMODEventController.OnDownbeat -= OnDownbeat;
		}

		private void Start()
		{
			staticCircle.transform.localScale = Vector3.one;
			staticCircleInitColor = staticCircle.color;
			staticCircleAlpha = 1f;
		}

		private void Update()
		{
			shrinkingCircle.transform.localScale = (1 - FMODEventController.downbeatProgress) * (Vector3.one * 2) + Vector3.one;

			// The fade fraction is frame time over half a downbeat, so most of the fade happens in
			// the first half of each downbeat.
			staticCircleAlpha = Mathf.Lerp(staticCircleAlpha, 0.45f, Time.deltaTime / (FMODEventController.secondsPerDownbeat / 2));
			staticCircle.color  = new Color(staticCircleInitColor.r, staticCircleInitColor.g, staticCircleInitColor.b, staticCircleAlpha);
		}

		void OnDownbeat()
		{
			staticCircleAlpha = 1f;
			burst.Play();
		}
	}
}
