/*
 * Which set of combat sound effects plays; the value is handed to FMOD's "Combat SFX Type"
 * parameter.
 */
public enum CombatSfxStyle
{
    Default = 0,
    Varied = 1
}
