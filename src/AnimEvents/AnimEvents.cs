using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AnimEvents
{
	// Default UnityEvents for use in animation.
	// Used for Event Components, to call functions in animation.
	public class AnimEvents : MonoBehaviour 
	{
		public bool useOnDisable;

		public List<int> useDisableIndexes = new List<int>();

		public List<UnityEvent> onAnimEvents = new List<UnityEvent>();

		// Use this to call your events from the animation system.
		public void CallEvent(int index)
		{
			if (index >= onAnimEvents.Count)
			{
				return;
			}

			onAnimEvents[index].Invoke();
		}

		private void OnDisable()
		{
			if (!useOnDisable)
			{
				return;
			}

			foreach (var item in useDisableIndexes)
			{
				if (item >= 0)
					CallEvent(item);
			}
		}
	}
}
