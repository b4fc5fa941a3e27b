/*
 * Scene-wide MonoBehaviour that holds serialized links between variables and scene objects, plus a
 * hidden dictionary of link entries keyed by name. Awake registers it in a static instance field.
 */
using System.Collections.Generic;
using Platformer.Components;
using UnityEngine;
using UnityEngine.Events;

namespace InGameCutsceneStuff.Runtime {
    public class CutsceneReferencesGO : MonoBehaviour {
        public YarnVariableSceneObjectLinks objectVariableAssociations = new YarnVariableSceneObjectLinks();
        [HideInInspector]
        public Dictionary<string, YarnVariableSceneObjectLinks.Entry> namedObjectAssociations = new Dictionary<string, YarnVariableSceneObjectLinks.Entry>();
        public static CutsceneReferencesGO instance;

        void Awake()
        {
            // The first instance to wake keeps the static reference; a later duplicate stays alive
            // and only logs an error.
            if (instance == null) instance = this;
            else DebugC.Error("There shouldn't be multiple instances of CutsceneReferences in this scene!");
        }

        void Start()
        {
            foreach (var objectVariableAssociation in objectVariableAssociations.entries)
            {
                
            }
        }
    }
}
