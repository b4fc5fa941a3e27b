/*
 * Smacking a copaganda piece deactivates its GameObject, taking it out of view.
 */
using UnityEngine;

namespace Minigames.PosterQuest
{
    public class PosterQuestCopaganda : MonoBehaviour
    {
        public void Smack()
        {
            gameObject.SetActive(false);
        }
    }
}
