using System.Collections.Generic;
using UnityEngine;

namespace InGameCutsceneStuff.Runtime {
    /// <summary>
    /// Scene objects switched on or off by yarn variables: an entry's objects are active only while
    /// every one of its variable comparisons holds (see CutsceneReferences.UpdateSceneObjectsLinkedToYarnVariables).
    /// </summary>
    [System.Serializable]
    public class YarnVariableSceneObjectLinks {
        public enum VariableType {
            Boolean,
            String,
            Integer,
        }

        [System.Serializable]
        public class Variable {
            public string name;
            public VariableType type;
            public ComparisonType comparisonType;
            public string stringValue;
            public int integerValue;
        }

        [System.Serializable]
        public class Entry {
            public string name;
            public List<Variable> variables = new List<Variable>();
            public List<GameObject> attachedGameobjects = new List<GameObject>();
        }

        public List<Entry> entries = new List<Entry>();
    }
}
