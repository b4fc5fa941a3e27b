// The scenes of the game, composed in code with the field values a scene would hold.
using System;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public const string First = "Logo";

    public static void Register()
    {
        Host.RegisterScene("Logo", Logo);
    }

    /// The start: two logos, then the title scene ("Intro").
    static void Logo()
    {
        var logoScreen = Add<LogoScreen>("LogoScreen");
        logoScreen.logos = new[]
        {
            new global::Logo { sprite = Resources.Load<Sprite>("Logos/Studio"), displayTime = 2f },
            new global::Logo { sprite = Resources.Load<Sprite>("Logos/Engine"), displayTime = 2f },
        };
        logoScreen.goToScene = "Intro";
        Add<LogoScreenController>("LogoScreenController").logoScreen = logoScreen;
        var ui = Add<LogoScreenUIController>("Canvas");
        ui.logoScreen = logoScreen;
        Fill(ui);
    }

    /// A new object carrying a new component.
    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// Fills the component's unset serialized references to components with new child objects carrying them.
    public static T Fill<T>(T component) where T : Component
    {
        for (Type t = component.GetType(); t != null && t.Assembly == component.GetType().Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                if (f.GetValue(component) is UnityEngine.Object o && o) continue;
                var child = new GameObject(f.Name);
                child.transform.SetParent(component.transform, false);
                f.SetValue(component, child.AddComponent(f.FieldType));
            }
        return component;
    }
}
