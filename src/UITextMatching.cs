/*
 * Copies each match label's text into its target every LateUpdate, so targets reflect changes made
 * during Update; pairs with either label unset are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITextMatching : MonoBehaviour
{
    [SerializeField]
    public List<MatchAndTarget> matchAndTargets = new List<MatchAndTarget>();

    [System.Serializable]
    public class MatchAndTarget
    {
        public string name;
        public TMPro.TMP_Text match;
        public TMPro.TMP_Text target;
        public void Copy()
        {
            if(match == null || target == null)
            {
                return;
            }
            target.text = match.text;
        }
    }

    void LateUpdate()
    {
        foreach(MatchAndTarget m in matchAndTargets)
        {
            m.Copy();
        }
    }
}
