// Stand-in for SteamManager, the companion script Steamworks.NET puts beside the game: a persistent component that
// initialises the Steam API (here the Steamworks stand-in), runs its callbacks each frame and shuts it down when
// destroyed. Asking Initialized creates the manager when the scene has none.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    bool initialized;

    static SteamManager Instance => instance != null ? instance : new GameObject("SteamManager").AddComponent<SteamManager>();

    public static bool Initialized => Instance.initialized;

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
    }

    void Update()
    {
        if (initialized) SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        if (initialized) SteamAPI.Shutdown();
    }
}
