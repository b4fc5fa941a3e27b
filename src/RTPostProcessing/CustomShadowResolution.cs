/*
 * Component for Light objects that can be added from the component menu and runs in edit mode.
 */
using UnityEngine;

namespace RTPostProcessing 
{
	[ExecuteInEditMode]
	[RequireComponent (typeof(Light))]
	[AddComponentMenu("RealToon/Tools/Custom Shadow Resolution")]
	public class CustomShadowResolution : MonoBehaviour
	{
		
	}
}
