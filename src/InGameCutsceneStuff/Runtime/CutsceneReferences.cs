using System.Linq;

using UnityEngine;
using UnityEngine.Events;


#if YARNSPINNER_INGAME_CUTSCENE_STUFF


using InGameCutsceneStuff.Runtime.Components;

using Yarn;
using Yarn.Unity;


namespace InGameCutsceneStuff.Runtime
{
	/// <summary>
	/// Trying to remove some of the many moving parts that seem to be the cause of the many-and-varied crashes in my game.
	/// Text in-game reference points for "ok this thing is called this in game and is here 
	/// that's that it can crash half the time if the component doesn't exist"
	/// </summary>
	public static class CutsceneReferences
	{
		private static DialogueVariableStorageController storage => FileStorage.variablesController;
		private static CutsceneReferencesGO instance => CutsceneReferencesGO.instance;

		public static void UpdateSceneObjectsLinkedToYarnVariables()
		{
			if (instance == null)
			{
				DebugC.Error("Couldn't update active objects from yarn variables - no CutsceneReferences instance found!");
				return;
			}

			YarnVariableSceneObjectLinks links = instance.objectVariableAssociations;
			if (links == null) return;

			foreach (var entry in links.entries)
			{
				bool objectShouldBeEnabled = true;

				for (int i = 0; i < entry.variables.Count; i++)
				{
					string finalKey = DialogueVariables.MakeVarName(entry.variables[i].name);
					switch (entry.variables[i].type)
					{
						case YarnVariableSceneObjectLinks.VariableType.Boolean:

							bool boolResult;
							if (!storage.TryGetValue(finalKey, out boolResult))
							{
								DebugC.Error("Couldn't update objects for yarn variable '" + finalKey + "'," +
									" which does not appear to exist in storage." +
									"\nCould be a typo!" +
									"\nTreating it as if the value is false for now, but... check on that, because this means Problems.");
								boolResult = false;
							}
							objectShouldBeEnabled = objectShouldBeEnabled && boolResult == (entry.variables[i].comparisonType == ComparisonType.IsEqualTo);
							break;

						case YarnVariableSceneObjectLinks.VariableType.String:

							string strResult;
							if (!storage.TryGetValue(finalKey, out strResult))
							{
								DebugC.Error("Couldn't update objects for yarn variable '" + finalKey + "'," +
								 " which does not appear to exist in storage." +
								 "\nCould be a typo!" +
								 "\nTreating it as if the value is an empty string for now, but... check on that, because this means Problems.");
								strResult = "";
							}
							objectShouldBeEnabled = objectShouldBeEnabled && (strResult == entry.variables[i].stringValue == (entry.variables[i].comparisonType == ComparisonType.IsEqualTo));
							break;

						case YarnVariableSceneObjectLinks.VariableType.Integer:

							float floatResult;
							if (!storage.TryGetValue(finalKey, out floatResult))
							{
								DebugC.Error("Couldn't update objects for yarn variable '" + finalKey + "'," +
								 " which does not appear to exist in storage." +
								 "\nCould be a typo!" +
								 "\nTreating it as if the value is 0 for now, but... check on that, because this means Problems.");
								floatResult = 0;
							}
							int intResult = Mathf.RoundToInt(floatResult);
							switch (entry.variables[i].comparisonType)
							{
								case ComparisonType.IsEqualTo:
								case ComparisonType.IsNotEqualTo:
									objectShouldBeEnabled = objectShouldBeEnabled && 
										(intResult == entry.variables[i].integerValue == (entry.variables[i].comparisonType == ComparisonType.IsEqualTo));
									break;

								case ComparisonType.IsGreaterThan:
									objectShouldBeEnabled = objectShouldBeEnabled && intResult > entry.variables[i].integerValue;
									break;

								case ComparisonType.IsLessThan:
									objectShouldBeEnabled = objectShouldBeEnabled && intResult < entry.variables[i].integerValue;
									break;

								default:
									break;
							}
							break;

						default:
							break;
					}
				}

				foreach (var go in entry.attachedGameobjects)
					if (go != null)
						go.SetActive(objectShouldBeEnabled);
			}
		}

		public static UnityEvent GetEvent(string name) => CutsceneReferencesGO.instance.transform.Find(name).GetComponent<EventTrigger>().eventToTrigger;
		public static Vector3 GetWalkToPoint(string name) => CutsceneReferencesGO.instance.transform.Find(name).GetComponent<CharacterWalkToLocation>().transform.position;
		public static Platformer.Components.CharacterControllerWaypoint[] GetWalkPath(string name) => CutsceneReferencesGO.instance.transform.Find(name).GetComponent<CharacterWalkPath>().waypoints;
		public static CameraWaypoint GetCinemachineCamera(string name) => CutsceneReferencesGO.instance.transform.Find(name).GetComponent<CinemachineCamera>().cameraWaypoint;
	}
}
#endif
