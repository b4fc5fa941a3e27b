// Stand-in for Cinemachine: SaveDuringPlayAttribute, an editor marker; nothing reads it here.
using System;

namespace Cinemachine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SaveDuringPlayAttribute : Attribute
    {
    }
}
