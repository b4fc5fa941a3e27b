/*
 * An empty PropertyAttribute subclass; serialized fields can be tagged with it, and it carries no
 * data of its own.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public class ReadOnlyAttribute : PropertyAttribute { }
}
