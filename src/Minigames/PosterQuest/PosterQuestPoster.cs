/*
 * Drives a poster's visuals. Hide turns off its mesh and approach circle, DisplayApproachCircle
 * shows the cue, and Smack reveals the mesh and plays a smoke effect turned toward the previous
 * poster in the chain.
 */
using FMODUnity;
using UnityEngine;

namespace Minigames.PosterQuest
{
    public class PosterQuestPoster : MonoBehaviour
    {
        [HideInInspector] public Transform prevPoster;

        [SerializeField] private GameObject mesh;
        [SerializeField] private SmokeRingController smackEffect;
        [SerializeField] private MinigameApproachCircle approachCircle;

        private void Start()
        {
            approachCircle.gameObject.SetActive(false);
            smackEffect.gameObject.SetActive(false);
        }

        public void Hide()
        {
            approachCircle.gameObject.SetActive(false);
            mesh.SetActive(false);
        }

        public void Reveal()
        {
            approachCircle.gameObject.SetActive(false);
            smackEffect.gameObject.SetActive(true);
            mesh.SetActive(true);
        }

        public void DisplayApproachCircle()
        {
            approachCircle.gameObject.SetActive(true);
        }

        public void Smack()
        {
            Reveal();
            CreateHitEffect();
        }

        private void CreateHitEffect()
        {
            smackEffect.gameObject.SetActive(true);
            smackEffect.Play();

            // LookAt uses the poster's forward as up. Without a previous poster, the effect keeps
            // its current rotation.
            if (prevPoster != null)
                smackEffect.transform.LookAt(prevPoster, transform.forward);
        }
    }
}
