/*
 * Note the player avoids by leaving its lane instead of swinging. It follows the normal path,
 * drawn half a unit sideways, and counts a quiet hit when the player moves off its height within
 * the hit window. If the window passes with the player still at its height, it counts a miss and
 * is destroyed. If the player is elsewhere at that point, it counts a quiet hit. isPast stops any
 * further scoring.
 */
using UnityEngine;

using DG.Tweening;

namespace Rhythm
{
    public class DodgeNote : BaseNote
	{
        //===============
        // Private Fields
        //===============

		[HideInInspector]
		public Animator animator;

		[HeaderAttribute("Misc.")]
		[SpaceAttribute(2f)]
        public SpriteRenderer sprite;

        //===============
        // Unity Methods
        //===============
		private void Start()
		{
			this.animator = sprite.GetComponent<Animator>();
			if (height == Height.Top)
			{
				sprite.flipY = true;
			}
			else
			{
                sprite.flipY = false;
			}

			// Spawn-mid dodge notes end half a unit past their lane: upward for Top, downward
			// otherwise.
			alteredHeightOffsetOffset = new Vector3(0.0f, height == Height.Top ? 0.5f : -0.5f, 0);
		}

		override public bool ShouldUnpause()
		{
			// Pausing ends once the dodge has been resolved.
			return isPast;
		}

		private void RhythmUpdateBegin()
		{
			if (side == Side.Left) {
				sprite.flipX = true;
			} else {
				sprite.flipX = false;
			}
			transform.localPosition = GetSongTransformPosition(songProgress, -0.5f) + heightOffset;
		}

		private void RhythmUpdate()
		{
			if (WithinHitRange() && PlayerDodged())
			{
				if (!isPast) {
					controller.Dodge(height);
					sprite.DOFade(0f, hideLength);
					CountHitQuiet();
					isPast = true;
				}
			}
			else if(PastHitRange())
			{
				if (player.height == height)
				{
					if (!isPast)
					{
						// In a tutorial, a paused note waits here until the player dodges, then
						// resumes the tutorial before the steps below.
						if (controller.showingTutorial && controller.missedPauseNotes.Contains(this)) {
							if (!PlayerDodged()) {
								return;
							} else {
								controller.TutorialResume();
							}
						}
						RhythmCamera.Shake(0.15f, 0.03f);
						CountMiss();
						Destroy (gameObject);
					}
				}
				else
				{
					if (!isPast)
					{
						CountHitQuiet();
						sprite.DOFade(0f, hideLength);
						isPast = true;
					}
				}

			}
		} 


		private bool PlayerDodged()
		{
			// Fires only on the frame the player leaves this height: the player was here on the
			// previous frame and is not now.
			return player.prevHeight == height && player.height != height;
		}

		private void CountHitQuiet()
		{
			// A quiet hit is scored with the tier set to accuracyTierCount and a bonus of zero.
			AttackInfo attack = new AttackInfo(info, songPosition)
			{
				tierOverride = controller.score.accuracyTierCount,
				bonusOverride = 0
			};
			controller.CountHit(height, attack);
		}
	}
}
