using System.Collections.Generic;
using UnityEngine;

// Approach indicators for Beatball pitches
//
// SetIndicator shows the next n indicators of the list (in turn, reusing the oldest). Each one
// shrinks from startScale to endScale over `length` seconds, reaching its end as the ball reaches
// the bat, then hides again.

namespace Minigames
{
	public class MinigameIndicatorController : MonoBehaviour
	{
		public List<Transform> indicators = new List<Transform>();
		public float startScale = 3f;
		public float endScale = 1f;

		protected float[] elapsed;
		protected float[] lengths;
		protected int nextIndicator;

		private void Awake()
		{
			elapsed = new float[indicators.Count];
			lengths = new float[indicators.Count];
			foreach (Transform indicator in indicators)
			{
				indicator.gameObject.SetActive(false);
			}
		}

		public void SetIndicator(float length, int n)
		{
			for (int i = 0; i < n && indicators.Count > 0; i++)
			{
				int index = nextIndicator;
				nextIndicator = (nextIndicator + 1) % indicators.Count;

				elapsed[index] = 0;
				lengths[index] = length;
				indicators[index].localScale = Vector3.one * startScale;
				indicators[index].gameObject.SetActive(true);
			}
		}

		private void Update()
		{
			for (int i = 0; i < indicators.Count; i++)
			{
				if (!indicators[i].gameObject.activeSelf)
				{
					continue;
				}

				elapsed[i] += Time.deltaTime;
				float progress = lengths[i] > 0 ? Mathf.Clamp01(elapsed[i] / lengths[i]) : 1;
				indicators[i].localScale = Vector3.one * Mathf.Lerp(startScale, endScale, progress);
				if (progress >= 1)
				{
					indicators[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
