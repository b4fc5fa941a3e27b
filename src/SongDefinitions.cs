/*
 * Asset holding the ordered song definitions, creatable from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SongDefinitions.asset", menuName = "Song Definitions", order = 10)]
public class SongDefinitions : ScriptableObject
{
    public SongDefinition[] definitions;
}
