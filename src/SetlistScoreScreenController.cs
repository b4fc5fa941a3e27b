/*
 * End-of-setlist score screen. A coroutine reveals each song's title, artist and score in turn,
 * then an audience bonus, raising targetTotalScore at each score. Update eases the shown total
 * toward that target. Once the coroutine enables the continue text, Interact loads the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;

using Rhythm;

public class SetlistScoreScreenController : MonoBehaviour
{
    public TextMeshProUGUI titleAndScore, totalScore, continueText;

    SetlistProgression progression;
    Player rewiredPlayer;

    /// <summary>
    /// The total the counter heads toward; it grows as the coroutine reveals each score.
    /// </summary>
    int targetTotalScore;
    float totalScoreDisplay, totalScoreVelocity;

    // Start is called before the first frame update
    void Start()
    {
        progression = QuaroRaController.rhythmProgression as SetlistProgression;
        rewiredPlayer = ReInput.players.GetPlayer(0);

        for (int i = 0; i < progression.scores.Length; i++)
        {
            titleAndScore.text = "";
        }
        StartCoroutine(AnimateScores());
    }

    IEnumerator AnimateScores()
    {
        // A 1 s pause first; each song then takes 0.5 + 0.5 + 2.5 = 3.5 s.
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < progression.scores.Length; i++)
        {
            titleAndScore.text = progression.songMetadatas[i].displayName;
            yield return new WaitForSeconds(0.5f);
            titleAndScore.text += "\n<size=75%>" + progression.songMetadatas[i].displayArtistName +"</size>";
            yield return new WaitForSeconds(0.5f);
            // Zero-padded to 7 digits: 4520 shows as "+0004520".
            titleAndScore.text += "\n+" + progression.scores[i].ToString().PadLeft(7, '0');
            targetTotalScore += progression.scores[i];
            // Zeroing the velocity makes SmoothDamp start each new climb from rest.
            totalScoreVelocity = 0f;
            yield return new WaitForSeconds(2.5f);
        }

        //audience bonus
        titleAndScore.text = "AUDIENCE BONUS";
        yield return new WaitForSeconds(0.5f);
        // Each audience point is worth 120, so 15 points add 1800.
        int audienceBonus = progression.audiencePoints * 120;
        titleAndScore.text += "\n+" + audienceBonus.ToString().PadLeft(7, '0');
        targetTotalScore += audienceBonus;
        totalScoreVelocity = 0f;

        yield return new WaitForSeconds(2.5f);

        // Update checks continueText.enabled before accepting Interact, so the screen can't be
        // left until the reveal ends.
        continueText.enabled = true;

        yield return null;
    }

    // Update is called once per frame
    void Update()
    {
        // Within 3 of the target the display snaps to it, so the counter doesn't crawl through the
        // last few points.
        if (totalScoreDisplay >= targetTotalScore - 3)
        {
            totalScoreDisplay = targetTotalScore;
        }
        totalScoreDisplay = Mathf.SmoothDamp(totalScoreDisplay, targetTotalScore, ref totalScoreVelocity, 0.25f);
        // The cast truncates, so the counter never shows a fractional value.
        totalScore.text = ((int)totalScoreDisplay).ToString().PadLeft(7, '0');
        if (rewiredPlayer.GetButtonDown("Interact") && continueText.enabled)
        {
            LevelManager.LoadLevel("C2_MainMenu", 0, true, false);
        } 
    }
}
