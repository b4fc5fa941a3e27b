/*
 * Fills the score texts once on start: the total is summed over songs 0 through the progression
 * index, and the latest song's score is shown as "+N".
 */
using UnityEngine;
using TMPro;
using Rhythm;

public class SetlistIntermissionScoreUIController : MonoBehaviour
{
    //Setup
    public SetlistIntermission intermission;
    public TextMeshPro scoreTextMesh;
    public TextMeshPro recentScoreTextMesh;

    // Start is called before the first frame update
    void Start()
    {
        SetlistProgression progression = QuaroRaController.rhythmProgression as SetlistProgression;
        if (progression != null)
        {
            int totalScore = 0;
            // The bound is inclusive, so the song just finished is counted.
            for (int i = 0; i <= progression.index; i++)
            {
                totalScore += progression.scores[i];
            }

            // At index 0 the recent line is left blank, since it would only repeat the total.
            if (progression.index > 0)
            {
                recentScoreTextMesh.text = string.Format("+{0}", progression.scores[progression.index]);
            }
            else
            {
                recentScoreTextMesh.text = "";
            }

            scoreTextMesh.text = totalScore.ToString();
        }
    }
}
