// Stand-in for Yarn Spinner's YarnCommand attribute: marks a static method as a command that any
// dialogue may call by the given name (the DialogueRunner stand-in finds them).
using System;

namespace Yarn.Unity
{
    [AttributeUsage(AttributeTargets.Method)]
    public class YarnCommandAttribute : Attribute
    {
        public string Name { get; }

        public YarnCommandAttribute(string name)
        {
            Name = name;
        }
    }
}
