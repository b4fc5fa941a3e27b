using UnityEngine;

namespace InGameCutsceneStuff.Runtime
{
	/// <summary>
	/// Had started seeing 8+ components all saying the same thing about a particular cutscene - to be honest, I started
	/// forgetting which cutscene they were part of - so this is trying to fix that mess by making it so they can all 
	/// be in a cutscene subgroup
	/// </summary>
	public class CutsceneComponentGroup : MonoBehaviour
	{

	}
}
