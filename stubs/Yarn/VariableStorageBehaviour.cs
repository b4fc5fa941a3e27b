// Stand-in for Yarn Spinner's Unity integration: the component a DialogueRunner reads and writes
// dialogue variables through.
using UnityEngine;

namespace Yarn.Unity
{
    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract bool TryGetValue<T>(string variableName, out T result);
        public abstract void SetValue(string variableName, string stringValue);
        public abstract void SetValue(string variableName, float floatValue);
        public abstract void SetValue(string variableName, bool boolValue);
        public abstract void Clear();
        public abstract bool Contains(string variableName);
    }
}
