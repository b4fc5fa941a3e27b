/*
 * Runs a set-piece scene, exposing a static Instance set in Start. The rhythm view and the
 * minigames take turns by toggling their camera objects. Objects each mode spawns are tracked so a
 * switch can destroy them. Every physics step it prunes destroyed entries and drives the cutscene
 * camera from whether SetpieceController.CutsceneOn is non-null. Every LateUpdate it shows the
 * pause camera while time is slowed. Commands arrive through SetpieceCommandReached and
 * PlayRhythmCommand.
 */
using UnityEngine;
using UnityEngine.Events;
using Rhythm;
using Minigames;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;

public class SetpieceControl : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is null before the first Start and, with several instances, points
    /// at the last one to start.
    /// </summary>
    public static SetpieceControl Instance { get; private set; }

    #region VARIABLES
    [Header("RhythmMaster and Minigames")]
    public RhythmController controller;
    public GameObject rhythmCam;
    public SetpieceEvent setpieceEvent;

    [System.Serializable]  
    public struct SetpieceMinigame
    {
        public Minigames.Type type;
        public GameObject minigameController;
        public GameObject cam;

        /// <summary>
        /// Fetches the IMinigame component on every access, so each controller object must carry
        /// one.
        /// </summary>
        public IMinigame SetGame { get { return minigameController.GetComponent<IMinigame>(); } }
    }
    /// <summary>
    /// Order matters: SwitchToMinigame and the lane command pick minigames by their position in
    /// this list.
    /// </summary>
    [SerializeField] protected List<SetpieceMinigame> minigames = new List<SetpieceMinigame>();
    public List<SetpieceMinigame> MinigameList { get { return minigames; } }
    public List<Camera> minigameCams = new List<Camera>();

    [Header("Cameras")]
    public Camera cutsceneCam;

    [SerializeField] protected Camera pauseCamera;
    protected float pauseCamTracker;

    
    /// <summary>
    /// Spawned notes, effects and balls are registered here so a mode switch can destroy them;
    /// destroyed entries are pruned in FixedUpdate.
    /// </summary>
    [HideInInspector] public List<BaseNote> createdNotes = new List<BaseNote>();
    [HideInInspector] public List<GameObject> rhythmEffects = new List<GameObject>();
    [HideInInspector] public List<BeatballTracker> createdBeatballs = new List<BeatballTracker>();
    public List<GameObject> disableOnCutscene = new List<GameObject>();

    [Header("Toggle Groups")]
    public List<string> ignoreSetpieceObjects;

    [Header("SongInfo Value Overrides")]
    public float damageOverride = 10f;
    public float regainHealthOverride = 5f;

    public bool countdownOn = true;

    #endregion VARIABLES

    
    protected void Start()
    {
        Instance = this;
        AllMinigamesOff();
    }

    protected void FixedUpdate()
    {
        CheckCreatedNotes();
        CheckRhythmEffects();
        // Runs every physics step, so a cutscene camera state set elsewhere is overwritten within
        // one step.
        CutsceneCamSwitch();
    }

    void CutsceneCamSwitch()
    {
        if (SetpieceController.CutsceneOn != null)
        {
            ToggleCutsceneCam(true);
        }
        else
        {
            ToggleCutsceneCam(false);
        }
    }

    public void StateOnCutscene(bool state)
    {
        // Sets every listed object to the given state, so passing true activates them.
        foreach (GameObject obj in disableOnCutscene)
        {
            obj.SetActive(state);
        }
    }

    protected void LateUpdate()
    {
        #region TIMESCALE_CHECK
        if (pauseCamera != null)
        {
            // Any scale below 1, such as 0.5, shows the pause camera, not only a full stop at 0.
            if (Time.timeScale < 1)
            {
                pauseCamera.gameObject.SetActive(true);
            }
            else
            {
                pauseCamera.gameObject.SetActive(false);
            }
        }
        #endregion TIMESCALE_CHECK
    }

    protected void ToggleCutsceneCam(bool state)
    {
        // Without a cutscene camera, the minigame cameras are left as they are.
        if (cutsceneCam == null)
        {
            return;
        }
        cutsceneCam.gameObject.SetActive(state);
        foreach (Camera c in minigameCams)
        {
            // Every minigame camera takes the opposite state of the cutscene camera, whichever
            // minigame is running.
            c.gameObject.SetActive(!state);
        }
    }

    public bool IsInIgnoreList(string name)
    {
        if (ignoreSetpieceObjects.Contains(name))
        {
            return true;
        }

        return false;
    }

    #region RHYTHM_INPUT
    /// <summary>
    /// Returns to the rhythm view. The rhythm camera goes on, and every minigame is reset and has
    /// its camera turned off; Beatball also gets ForceCameraSide(false). Start calls this, so each
    /// entry needs its controller and camera assigned.
    /// </summary>
    public void AllMinigamesOff()
    {
        rhythmCam.SetActive(true);

        foreach (SetpieceMinigame m in minigames)
        {
            if (m.type == Minigames.Type.Beatball)
            {
                m.minigameController.GetComponent<BeatballController>().ForceCameraSide(false);
            }
            m.SetGame.Reset();
            m.cam.SetActive(false);
        }
    }

    public bool RhythmOn { get { return rhythmCam.activeSelf; } }
    public bool MinigameOn { get { return minigames.Any(m => m.cam.activeSelf); } }

    /// <summary>
    /// The rhythm view and its spawned notes, effects and balls are cleared before the chosen
    /// camera is switched on and its game is reset with extraVariables. minigameIndex must be a
    /// valid position in minigames.
    /// </summary>
    public void SwitchToMinigame(int minigameIndex, int extraVariables = 0)
    {
        rhythmCam.SetActive(false);
        SwitchAwayFromRhythm();
        SwitchAwayFromBeatball();

        minigames[minigameIndex].cam.SetActive(true);
        minigames[minigameIndex].SetGame.Reset(extraVariables);
    }

    protected void SwitchAwayFromRhythm()
    {
        CheckCreatedNotes();

        for (int i = 0; i < createdNotes.Count; i++)
        {
            if (createdNotes[i] != null)
            {
                // A hold note is passed to the player's StopHold before its object is destroyed.
                if (createdNotes[i] is HoldNote)
                {
                    controller.player.StopHold(createdNotes[i] as HoldNote);
                }
                Destroy(createdNotes[i].gameObject);
            }
        }
        createdNotes = new List<BaseNote>();

        //Keep list updated
        CheckRhythmEffects();

        for (int i = 0; i < rhythmEffects.Count; i++)
        {
            if (rhythmEffects[i] != null)
            {
                Destroy(rhythmEffects[i]);
            }
        }
        rhythmEffects = new List<GameObject>();
    }

    protected void SwitchAwayFromBeatball()
    {
        CheckCreatedBeatballs();

        int numberDestroyed = 0;
        for (int i = 0; i < createdBeatballs.Count; i++)
        {
            if (createdBeatballs[i].obj != null)
            {
                Destroy(createdBeatballs[i].obj);
                numberDestroyed += 1;
            }
        }
        createdBeatballs = new List<BeatballTracker>();

        // Only the first Beatball minigame found has its queued balls cleared.
        foreach (SetpieceMinigame m in minigames)
        {
            if (m.SetGame is SetpieceBeatballController)
            {
                (m.SetGame as SetpieceBeatballController).ClearBallQueue();
                break;
            }
        }
    }

    protected void CheckCreatedNotes()
    {
        // Walks backwards so RemoveAt does not shift entries still to be checked. Destroyed Unity
        // objects compare equal to null and are removed here.
        for (int i = createdNotes.Count - 1; i >= 0; i--)
        {
            if (createdNotes[i] == null)
            {
                createdNotes.RemoveAt(i);
            }
        }
    }

    protected void CheckRhythmEffects()
    {
        for (int i = rhythmEffects.Count - 1; i >= 0; i--)
        {
            if (rhythmEffects[i] == null)
            {
                rhythmEffects.RemoveAt(i);
            }
        }
    }

    public void AddBeatballBall(BeatballBall ball, GameObject obj)
    {
        createdBeatballs.Add(new BeatballTracker(ball, obj));
    }

    protected void CheckCreatedBeatballs()
    {
        for (int i = createdBeatballs.Count - 1; i >= 0; i--)
        {
            if (createdBeatballs[i].obj == null)
            {
                createdBeatballs.RemoveAt(i);
            }
        }
    }

    public struct BeatballTracker
    {
        public BeatballBall ball;
        public GameObject obj;

        public BeatballTracker(BeatballBall ball, GameObject obj)
        {
            this.ball = ball;
            this.obj = obj;
        }
    }
    #endregion RHYTHM_INPUT

    public void SetUpMinigames()
    {
        foreach (SetpieceMinigame m in minigames)
        {
            m.SetGame.SetUp();
        }
    }

    public bool CheckMinigameActive(IMinigame minigame)
    {
        foreach (SetpieceMinigame m in minigames)
        {
            // Compares component references, and the first matching entry decides. A minigame not
            // in the list counts as inactive.
            if (m.SetGame == minigame)
            {
                if (m.cam.activeSelf == true)
                {
                    return true;
                }
                return false;
            }
        }

        return false;
    }

    #region COMMAND_FUNCTIONS

    [System.Serializable]
    public class SetpieceEvent : UnityEvent<CommandData> { }

    public class CommandData
    {
        /// <summary>
        /// Null unless built with the int constructor. The bool constructor leaves it null, and the
        /// int constructor leaves toggle true.
        /// </summary>
        public int? index;
        public bool toggle = true;

        public CommandData(bool toggle)
        {
            this.toggle = toggle;
        }

        public CommandData(int index)
        {
            this.index = index;
        }
    }

    public void SetpieceCommandReached(CommandInfo info, GameObject obj)
    {
        // Only lane 1 is handled: a whistle switches to minigame 0 and starts it (extra variable 1,
        // which the beat-jump needs to toggle on), and anything else returns to the rhythm view.
        // Other lanes do nothing.
        if (info.lane == 1) //Do minigame switch
        {
            if (info.whistle)
            {
                SwitchToMinigame(0, 1);
            }
            else
            {
                AllMinigamesOff();
            }
        }
    }

    public void PlayRhythmCommand(CommandData data) //Start playing the rhythm game
    {
        // Acts only on the bool form: new CommandData(false) calls InitializeAndPlay(false), while
        // new CommandData(3) does nothing.
        if (data.index == null)
        {
            controller.InitializeAndPlay(data.toggle);
            return;
        }
    }
    #endregion COMMAND_FUNCTIONS
}
