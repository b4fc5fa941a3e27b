/*
 * Draws a fully transparent one-unit gizmo sphere at each component's position.
 */
using UnityEngine;

namespace InGameCutsceneStuff.Runtime
{
	public class CutsceneComponentBase : MonoBehaviour
	{
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.clear;
			Gizmos.DrawSphere(transform.position, 1f);
		}
	}
}
