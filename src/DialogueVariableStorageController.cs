/*
 * Adapts the dialogue runtime's variable storage to the current profile's DialogueVariables,
 * forwarding every read and write through FileStorage.variables so dialogue sees quest flags and
 * profile variables under the same names.
 */
using System;
using Rewired;
using UnityEngine;
using Yarn;
using Yarn.Unity;

public class DialogueVariableStorageController : VariableStorageBehaviour
{
    public bool enableLogging = false;

    /// <summary>
    /// Reads the float stored under $songDifficulty rounded to the nearest integer, or 0 when
    /// absent.
    /// </summary>
    [Obsolete("Use difficulty instead")]
    public int introDifficulty => Mathf.RoundToInt(FileStorage.variables.GetValueDefault("$songDifficulty", 0f));

    public override bool TryGetValue<T>(string variableName, out T result)
    {
        if (FileStorage.variables.TryGetValue(variableName, out result))
        {
            LogMessage($"get {variableName}");
            return true;
        }

        LogMessage($"not found {variableName}");
        return false;
    }

    /// <summary>
    /// Writes a fixed bool under the given name through the same path as the bool SetValue
    /// override.
    /// </summary>
    public void SetTrue(string variableName)
    {
        LogMessage($"{variableName} = {true}");
        FileStorage.variables.SetValue(variableName, true);
    }
    
    public void SetFalse(string variableName)
    {
        LogMessage($"{variableName} = {false}");
        FileStorage.variables.SetValue(variableName, false);
    }

    public override void SetValue(string variableName, string stringValue)
    {
        LogMessage($"{variableName} = \"{stringValue}\"");
        FileStorage.variables.SetValue(variableName, stringValue);
    }

    public override void SetValue(string variableName, float floatValue)
    {
        LogMessage($"{variableName} = {floatValue}f");
        FileStorage.variables.SetValue(variableName, floatValue);
    }

    public override void SetValue(string variableName, bool boolValue)
    {
        LogMessage($"{variableName} = {boolValue}");
        FileStorage.variables.SetValue(variableName, boolValue);
    }

    /// <summary>
    /// Empties only the plain variables and quests directly, so unlike ClearAllVariables it neither
    /// marks the store dirty nor refreshes scene objects, and it leaves the serialization lists
    /// untouched.
    /// </summary>
    public override void Clear()
    {
        FileStorage.variables.variables.Clear();
        FileStorage.variables.quests.Clear();
    }

    public override bool Contains(string variableName)
    {
        return FileStorage.variables.Contains(variableName);
    }

    void LogMessage(string message)
    {
        if (!enableLogging)
            return;
    }
}
