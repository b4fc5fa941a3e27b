/*
 * Shows the judgement text for one attack and then hides it through a three-state machine advanced
 * in FixedUpdate. Holding keeps the text fully visible for holdTimer seconds, Fading eases its
 * alpha down and shrinks it over fadeTimer seconds, and Hidden waits for the next Show. Show
 * resets text, size and state, and needs the TextMeshPro component that Start caches.
 */
using TMPro;
using UnityEngine;

namespace Rhythm
{
    [RequireComponent(typeof(TextMeshPro))]
    public class ScoreBillboard : MonoBehaviour
    {
        private enum State { Holding, Fading, Hidden }

        private float initialFontSize;
        
        public float holdTimer = 0.1f;
        public float fadeTimer = 0.2f;
        
        private State state = State.Hidden;

        [HideInInspector]
        public Score score;
        [HideInInspector]
        public AttackInfo attack;
        [HideInInspector]
        public TextMeshPro attackText;

        private float stateTimer = 0.0f;

        void Start()
        {
            attackText = GetComponent<TextMeshPro>();
            attackText.alpha = 0.0f;
            initialFontSize = attackText.fontSize;
        }

        void FixedUpdate()
        {
            switch (state)
            {
                case State.Holding:
                    FixedUpdate_Holding();
                    break;

                case State.Fading:
                    FixedUpdate_Fading();
                    break;

                case State.Hidden:
                    FixedUpdate_Hidden();
                    break;
                
                default: return;
            }
        }

        void FixedUpdate_Holding()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so both timers count
            // fixed-step time.
            if ((stateTimer -= Time.deltaTime) <= 0.0f)
            {
                state = State.Fading;
                stateTimer = fadeTimer;
            }
        }

        void FixedUpdate_Fading()
        {
            // stateTimer / fadeTimer runs from 1 to 0; the eased value sets alpha and maps scale
            // from 1 down to 0.5, so t = 0.5 gives 0.75.
            float t = Interp.OutQuad(stateTimer / fadeTimer);
            attackText.alpha = t;
            
            transform.localScale = (t + 1.0f) / 2.0f * Vector3.one;
            
            if ((stateTimer -= Time.deltaTime) <= 0)
            {
                state = State.Hidden;
                // The last fading frame leaves some alpha, so it is cleared fully here.
                attackText.alpha = 0.0f;
            }
        }

        void FixedUpdate_Hidden() {}
        
        public void Show(Score score, AttackInfo attack)
        {
            this.score = score;
            this.attack = attack;
            attackText.text = attack.GetTierText(score);
            attackText.alpha = 1.0f;
            transform.localScale = Vector3.one;

            // Perfect attacks use the original font size, others 80 percent of it.
            if (attack.IsPerfect(score))
            {
                attackText.fontSize = initialFontSize;
            }
            else
            {
                attackText.fontSize = initialFontSize * 0.8f;
            }

            state = State.Holding;
            stateTimer = holdTimer;
        }
    }
}
