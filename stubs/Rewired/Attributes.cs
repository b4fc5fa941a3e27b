// Stand-in for the Rewired input system: the attributes its generated constants carry (the
// stand-in reads the game's actions and players from them), the inspector attribute for action
// ids, and the controller template interfaces.
using System;

namespace Rewired.Dev
{
    /// Marks a constant holding an action id, with the action's category and name.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    /// Marks a constant holding a player id, with the player's name.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}

namespace Rewired
{
    /// Inspector hint: the int field holds an action id from the given constants class.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ActionIdPropertyAttribute : Attribute
    {
        public Type Type { get; }

        public ActionIdPropertyAttribute(Type type) { Type = type; }
    }

    public interface IControllerTemplate { }

    public interface IControllerTemplateAxis { }
}
