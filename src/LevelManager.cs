using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

using Platformer;
using Audio;
using Rhythm;
using UnityEngine.Events;
using System.Linq;

public class LevelManager : MonoBehaviour {
    [SerializeField] float transitionTimer = 1.0f;

    public enum LoadState {
        None,
        InProgress,
        Complete
    }

    // LevelManager variables
    static Animator animator;
    Canvas canvas;
    static LoadState anim; // Loading status coming from this object's Animator component
    static LoadState preload; // Loading status in the background coming from asynchronous loading
    static bool canLoad = false; // Allows the Preload to finish before calling the Animator 
    static bool useTransition = true; // Use Animator to play dissolve 
    static int spawnpoint;
    static string loadLevelIndex = "";
    static string unloadLevelIndex = "";
    static LevelSpawnPoints spawnPoints;
    static bool increaseAreasVisited = false;
    static Scene loadStartScene; // The scene shown when the load began; a reload of it has the same name

    //Time in current level
    static float timeInLevel = 0;

    /////////////////
    // Initialization
    /////////////////
    void Awake() {
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        animator = GetComponent<Animator>(); // animator is located on the LevelManager
        canvas = GetComponentInParent<Canvas>();
        canvas.worldCamera = Camera.main;
        canvas.planeDistance = 1;
    }

    void Start() {
        //Update the variables in case you save at the beginning of the scene
        InGameCutsceneStuff.Runtime.CutsceneReferences.UpdateSceneObjectsLinkedToYarnVariables();
    }

    /////////////
    /// <summary>
    /// Controls level loading
    /// </summary>
    void LateUpdate() {
        // Increment how long we've spent in the level (used by save files)
        timeInLevel += Time.deltaTime;

        // In case the camera is deleted, find it again
        if (canvas.worldCamera == null) {
            canvas.worldCamera = Camera.main;
        }

        // In case the animator is deleted, find it again
        if (animator == null) {
            animator = GetComponent<Animator>();
        }

        // If we've started preloading a level, this will use our coroutine to load it as fast as it can, and activate the scene when the fade is complete.
        if (preload == LoadState.InProgress) {
            StopAllCoroutines();
            loadStartScene = SceneManager.GetActiveScene();
            StartCoroutine(LoadAsyncScene(loadLevelIndex));
            preload = LoadState.Complete;
        }

        if (useTransition) {
            TransitionalLoad();
        }
        else {
            SnapLoad();
        }
    }

    void OnFinishedLoading() {
        // Pause the music if the level has no music controller
        if (!FindObjectOfType<BackgroundMusicController>()) {
            BackgroundMusicController.Pause();
        }

        // Get the Spawnpoint Manager of the Level
        spawnPoints = FindObjectOfType<LevelSpawnPoints>();

        // Unpause the game and allow pausing
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.canPause = true;

        // Clear the reference to the player's dialogue view
        QuaroRaController.mainDialogueView = null;

        QuaroRaController.playerCanMove = true;

        // Reset LevelManager state
        anim = LoadState.None;
        preload = LoadState.None;
        useTransition = true;
        loadLevelIndex = "";

        PlaceCharactersAtSpawnPoint();

        // A level entered with shouldIncreaseAreasVisited counts towards the areas visited this time of day
        if (increaseAreasVisited) {
            FileStorage.variables.areasVisited++;
            increaseAreasVisited = false;
        }

        //Update the variables since the scene has changed
        InGameCutsceneStuff.Runtime.CutsceneReferences.UpdateSceneObjectsLinkedToYarnVariables();

        //Clear time in level
        timeInLevel = 0;
    }

    /// <summary>
    /// Transitional loading allows us to dissolve between each scene
    /// </summary>
    void TransitionalLoad() {
        // If you request a scene switch, this starts first, then the scene turns black
        if (anim == LoadState.InProgress) {
            QuaroRaController.canPause = false;
            QuaroRaController.inTransition = true;
            
            if (transitionTimer > 0) {
                QuaroRaController.pausedState = PausedState.LoadingScene;
                transitionTimer -= Time.unscaledDeltaTime;
            }
            else {
                anim = LoadState.Complete; // This initiates the scene switch to finish [see below]
            }
        }

        // Once the scene changes over, turn off the black screen
        else if (SceneManager.GetActiveScene().Equals(SceneManager.GetSceneByName(loadLevelIndex)) && SceneManager.GetActiveScene() != loadStartScene) {
            OnFinishedLoading();
            StartCoroutine(TransitionAway());
        }

        else {
            QuaroRaController.inTransition = false;
            transitionTimer = 1.0f;
        }
    }

    IEnumerator TransitionAway() {
        yield return new WaitForSecondsRealtime(0.25f);
        

        if (animator == null) {
            animator = GetComponent<Animator>();
        }

        animator.Play("TransitionAway");
    }

    /// <summary>
    /// Quick snapping with no transitions
    /// </summary>
    void SnapLoad() {
        // If you request a scene switch, this starts first, then the scene turns black
        if (anim == LoadState.InProgress) {
            QuaroRaController.canPause = false;
            QuaroRaController.inTransition = true;
            anim = LoadState.Complete; // This initiates the scene switch to finish [see below]
        }

        // Once the scene changes over, turn off the black screen
        else if (SceneManager.GetActiveScene().Equals(SceneManager.GetSceneByName(loadLevelIndex)) && SceneManager.GetActiveScene() != loadStartScene) {
            OnFinishedLoading();
        }

        else {
            QuaroRaController.inTransition = false;
        }
    }

    #region Static Methods
    /// <summary>
    /// Preloads the asynchronous scene
    /// </summary>
    /// <param name="sceneIndex">Name of the scene to preload</param>
    public static void PreloadLevel(string sceneIndex, int spawn = 0) {
        // Only loads if another level isn't in the process of loading
        if(preload == LoadState.None || loadLevelIndex != sceneIndex) {
            canLoad = false; // requires LevelManager.LoadLevel() to finish background loading first
            unloadLevelIndex = loadLevelIndex;
            loadLevelIndex = sceneIndex;
            preload = LoadState.InProgress;
            spawnpoint = spawn;
        }
    }

    /// <summary>
    /// When the scene is finished preloading, this function will mark the scene as ready to activate (but it will not be activated yet)
    /// </summary>
    public static void LoadLevel() {
        // Only switch scenes once you've started the loading (prevents the player from loading the next scene on accident)
        if(preload != LoadState.None) {
            animator.Play("Transition", -1, 0.5f); // jump into the animation to shorten transition time
            anim = LoadState.InProgress; // tell us load has started, so we don't chance it later
            canLoad = true;
        }
    }

    /// <summary>
    /// Switches scenes by the scene index by preloading and then loading a fresh scene with no overlap
    /// </summary>
    /// <param name="sceneIndex">Name of the scene to switch to</param>
    public static bool LoadLevel(string sceneIndex, int spawn = 0, bool transition = true, bool shouldIncreaseAreasVisited = false) {
        if (anim == LoadState.None) {
            anim = LoadState.InProgress;

            useTransition = transition;

            if (transition) {
                animator.Play("Transition", -1, 0.5f);
            }

            spawnpoint = spawn;
            canLoad = true;

            if (preload == LoadState.None || loadLevelIndex != sceneIndex) {
                unloadLevelIndex = loadLevelIndex;
                loadLevelIndex = sceneIndex;
                preload = LoadState.InProgress;
            }

            increaseAreasVisited = shouldIncreaseAreasVisited;

            return true;
        }
        else {
            return false;
        }
    }

    public static bool LoadLevelStory(string sceneIndex, int spawn = 0, float setTime = -1, bool transition = true, bool shouldIncreaseAreasVisited = false) {
        if (anim == LoadState.None) {
            anim = LoadState.InProgress;

            useTransition = transition;

            if (transition) {
                animator.Play("Transition", -1, 0.5f);
            }

            spawnpoint = spawn;
            canLoad = true;

            if (preload == LoadState.None || loadLevelIndex != sceneIndex) {
                unloadLevelIndex = loadLevelIndex;
                loadLevelIndex = sceneIndex;
                preload = LoadState.InProgress;
            }


            //Save the position
            FileStorage.variables.currentScene = sceneIndex;
            FileStorage.variables.currentSpawn = spawn;

            //Optionally save the time
            if (setTime >= 0) {
                FileStorage.variables.SetValue("$current_time", setTime);
            }
            FileStorage.profile.SaveVariables();   // at once: the story menu's QuaroRa destroys itself and saves nothing later

            increaseAreasVisited = shouldIncreaseAreasVisited;

            return true;
        }
        else {
            return false;
        }
    }

    public static void LoadBeatmap(string stageScene, string beatmapPath, string finishScene, int spawn = 0, int finishSpawn = 0, bool transition = true) {
        if (LoadLevel(stageScene, spawn, transition)) {
            QuaroRaController.rhythmProgression = new DefaultProgression(beatmapPath, stageScene, finishScene, finishSpawn);
        }
    }

    public static void LoadBeatmap(string stageScene, string beatmapPath, int spawn = 0, bool transition = true) {
        if (LoadLevel(stageScene, spawn, transition)) {
            QuaroRaController.rhythmProgression = new DefaultProgression(beatmapPath, stageScene);
        }
    }

    public static void LoadBeatmap(string beatmapPath, int spawn = 0, bool transition = true) {
        var stage = "";
        if (BeatmapIndex.defaultIndex.TryFindStageByPath(beatmapPath, out stage)) {
            if (LoadLevel(stage, spawn, transition)) {
                QuaroRaController.rhythmProgression = new DefaultProgression(beatmapPath, stage);
            }
        }
        else if (LoadLevel("TrainStationRhythm", spawn, transition)) {
            QuaroRaController.rhythmProgression = new DefaultProgression(beatmapPath, "TrainStationRhythm");
            Debug.LogWarning("Failed to find stage for song at path " + beatmapPath);
        }
    }

    public static void LoadArcadeBeatmap(string beatmapPath, int spawn = 0, bool transition = true) {
        if (LoadLevel("OpeningMemory", spawn, transition)) {
            QuaroRaController.rhythmProgression = new ArcadeProgression(beatmapPath);
        }
    }

    public static void LoadCircuitBeatmaps(string[] beatmapPaths, string finishScene, int spawn = 0, bool transition = true) {
        string[] stageScenes = new string[beatmapPaths.Length];

        for (int i = 0; i < stageScenes.Length; i++) {
            if (!BeatmapIndex.defaultIndex.TryFindStageByPath(beatmapPaths[i], out stageScenes[i])) {
                stageScenes[i] = "TrainStationRhythm";
            }
        }

        if (LoadLevel(stageScenes[0], spawn, transition)) {
            QuaroRaController.rhythmProgression = new CircuitProgression(beatmapPaths, stageScenes, "CircuitIntermission", finishScene);
        }
    }

    /// <summary>
    /// Resets the scene by reloading it directly
    /// </summary>
    /// <param name="spawn">Spawn point to place the characters at</param>
    public static void RestartLevel(int spawn = 0) {
        LoadLevel(SceneManager.GetActiveScene().name, spawn);
    }

    /// <summary>
    /// Returns the loading state of the currently preloading scene
    /// </summary>
    /// <returns></returns>
    public static LoadState GetPreloadingState() {
        return preload;
    }


    public static bool IsDoneLoading() {
        return !(preload == LoadState.InProgress);
    }


    #endregion

    #region Loading Scenes
    /// <summary>
    /// Places the character in the right area in the new scene
    /// </summary>
    static void PlaceCharactersAtSpawnPoint() {
        LevelSpawnPoints spawnPoints = FindObjectOfType<LevelSpawnPoints>();

        if (spawnPoints != null) {
            spawnPoints.PlaceCharacters(spawnpoint);
        }
        else {
            Debug.Log("No spawnpoints found!");
        }
    }

    /// <summary>
    /// Loads the scene in the background asynchronously
    /// </summary>
    /// <param name="loadIndex">Scene name to load</param>
    /// <returns></returns>
    IEnumerator LoadAsyncScene(string loadIndex) {
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(loadIndex);
        asyncOperation.allowSceneActivation = false;

        while (!asyncOperation.isDone) {
            // Activates the scene ONLY when it is at 90% loading (meaning the scene is done), AND the scene has finished dissolving away AND the load sceen hasn't been overridden by another load
            if (asyncOperation.progress >= 0.9f && canLoad && anim == LoadState.Complete && loadIndex == loadLevelIndex) {
                asyncOperation.allowSceneActivation = true;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Unloads the scene in the background asynchronously
    /// </summary>
    /// <param name="loadIndex">Scene name to unload</param>
    /// <returns></returns>
    IEnumerator UnloadAsyncScene(string loadIndex) {
        // Unloads scene once it is on screen if it still exists
        if (SceneManager.GetSceneByName(loadIndex).IsValid()) {
            AsyncOperation asyncOperation = SceneManager.UnloadSceneAsync(loadIndex);

            while (!asyncOperation.isDone) {
                yield return null;
            }
        }
    }
    #endregion

        /// <summary>
    /// Plays a transition for each interactable type!
    /// </summary>
    /// <param name="type">Type of interaction</param>
    /// <param name="activate">Did the player get something out of it?</param>
    public static void InteractTransition(Interactables.Type type, bool activate = true) {
        if (type == Interactables.Type.PatternFindX) {
            Debug.Log("Playing animation for type: " + type.ToString());
            animator.Play(activate ? "ApertureTransition" : "ApertureFinish", -1, 0f);
        }
    }
}
