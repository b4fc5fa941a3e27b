// The scenes of the game, composed in code with the field values a scene would hold.
using System;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string First = "Logo";

    public static void Register()
    {
        Host.RegisterScene("Logo", Logo);
        RegisterMenus();
        RegisterRhythm();
        RegisterResults();
        RegisterSetlist();
        RegisterSettings();
        RegisterMinigames();
        RegisterOverworld();
        RegisterDialogue();
    }

    // Each part of the game registers its scenes in a file of its own under Scenes/.
    static partial void RegisterMenus();
    static partial void RegisterRhythm();
    static partial void RegisterResults();
    static partial void RegisterSetlist();
    static partial void RegisterSettings();
    static partial void RegisterMinigames();
    static partial void RegisterOverworld();
    static partial void RegisterDialogue();

    /// The persistent object of the boot scene (tag "QuaroRa"): game state, saves, dialogue variables, Steam.
    /// A scene started on its own composes it too, as the boot scene would have left it.
    public static GameObject Boot()
    {
        GameObject quaroRa = GameObject.FindWithTag("QuaroRa");
        if (quaroRa != null) return quaroRa;
        quaroRa = new GameObject("QuaroRa") { tag = "QuaroRa" };
        quaroRa.SetActive(false);   // as in a scene, every component is there before the first Awake
        quaroRa.AddComponent<DontDestroyOnLoad>();
        quaroRa.AddComponent<QuaroRaController>();
        var variables = quaroRa.AddComponent<DialogueVariableStorageController>();
        quaroRa.AddComponent<FileStorageController>().variablesController = variables;
        quaroRa.AddComponent<SteamScript>();
        quaroRa.SetActive(true);
        return quaroRa;
    }

    /// The start: two logos, then the title scene ("Intro").
    static void Logo()
    {
        Boot();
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

    /// The loading screen every scene holds: the LevelManager with its transition animator, on a canvas of its own
    /// unless one is given.
    public static LevelManager LoadingScreen(Transform canvas = null)
    {
        var levelManager = new GameObject("LevelManager");
        levelManager.transform.SetParent(canvas != null ? canvas : Add<Canvas>("LoadingCanvas").transform, false);
        levelManager.AddComponent<Animator>();
        return levelManager.AddComponent<LevelManager>();
    }

    /// A new object carrying a new component.
    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// Fills the component's unset serialized references to components with new child objects carrying them
    /// (not hidden fields, which a scene never sets).
    public static T Fill<T>(T component) where T : Component
    {
        for (Type t = component.GetType(); t != null && t.Assembly == component.GetType().Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(HideInInspector))) continue;
                if (f.GetValue(component) is UnityEngine.Object o && o) continue;
                var child = new GameObject(f.Name);
                child.transform.SetParent(component.transform, false);
                f.SetValue(component, child.AddComponent(f.FieldType));
            }
        return component;
    }
}
