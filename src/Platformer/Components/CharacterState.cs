/*
 * Character states: default, swimming, rail grinding and teleport.
 */
namespace Platformer.Components
{
    public enum CharacterState
    {
        Default,
        Swimming,
        RailGrinding,
        Teleport,
    }
}
