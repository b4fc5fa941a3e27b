/*
 * Between the stages of a circuit ("CircuitIntermission", where CircuitProgression.Finish goes): shows
 * the score of the stage just played, the circuit's total so far and the song of the next stage;
 * Interact goes on to the next stage, or after the last one to the circuit's finish scene.
 */
using UnityEngine;
using TMPro;
using Rewired;
using Rhythm;

public class CircuitIntermissionController : MonoBehaviour
{
    public TextMeshProUGUI stageScore;
    public TextMeshProUGUI totalScore;
    public TextMeshProUGUI nextSong;

    private Player rewired;
    private CircuitProgression progression;
    private bool continued = false;

    void Start()
    {
        rewired = ReInput.players.GetPlayer(0);
        progression = QuaroRaController.rhythmProgression as CircuitProgression;

        stageScore.text = progression.GetScore().ToString().PadLeft(7, '0');
        totalScore.text = progression.GetScoreSum().ToString().PadLeft(7, '0');
        nextSong.text = progression.GetIndex() < progression.beatmapPaths.Length - 1 ? progression.GetNextBeatmapPath() : "";
    }

    void Update()
    {
        if (rewired.GetButtonDown("Interact") && !continued)
        {
            continued = true;
            progression.GotoNextStage();
        }
    }
}
