/*
 * Single-hit enemy note. While Moving, RhythmUpdateBegin places it along the spawn-to-target path,
 * fades it out when hiding is set, and shrinks a timing circle over the last part of the approach.
 * RhythmUpdate then checks for a swing inside the hit window. A hit is scored, a random particle
 * effect is spawned, and the note switches to Dead, where the base class flies it off. A note that
 * passes the window without being hit counts a miss only once, guarded by isPast.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;

namespace Rhythm
{
    public class DefaultNote : BaseKillableNote
	{
        //===============
        // Private Fields
        //===============

        [HeaderAttribute("Misc.")]
		[SpaceAttribute(2f)]
        public SpriteRenderer sprite;

        public SpriteRenderer staticCircle;

        public SpriteRenderer shrinkCircle;

		public SpriteRenderer twinBar;

		public List<ParticleEffects> hitEffects;

		private Animator animator;

		private State state;

		private Color defaultColor;

		Vector3 twinBarBaseScale;

		private float circleTime;

		private float progressCircleStart = 0.6f;

		private bool isCircleVisible = false;

		private enum State
		{
			Moving,
			Dead
		}

        //===============
        // Public Methods
        //===============

		public bool moving => state == State.Moving;

		public override bool dead => state == State.Dead;

		/// <summary>
		/// Picks a random entry on each read; the integer Random.Range excludes its maximum, so
		/// every entry can be picked, and the list must not be empty.
		/// </summary>
		ParticleEffects hitEffect => hitEffects[Random.Range(0, hitEffects.Count)];

		//===============
		// Unity Methods
		//===============
		private void Start()
		{
			animator = sprite.GetComponent<Animator>();
			if (height == Height.Top)
			{
				animator.Play("DefaultBaseEnemyAirRun");
				// Top notes also get their twin bar flipped vertically.
				twinBar.flipY = true;
			}
			else
			{
				animator.Play("DefaultBaseEnemyGroundRun");
			}
			// The twin bar is made fully opaque only for twin notes that do not hide.
			if (twinNote && !hiding)
			{
				twinBar.color = new Color(twinBar.color.r, twinBar.color.g, twinBar.color.b, 1f);
			}
			// Captured at Start so the in-range tint can be undone on a hit.
			defaultColor = sprite.color;
		}

		override public bool ShouldUnpause()
		{
			// Pausing ends only once this note is dead.
			return state == State.Dead;
		}

		private void RhythmUpdateBegin()
		{
			switch (state)
			{
				case State.Moving:
					transform.localPosition = GetSongTransformPosition(songProgress) + heightOffset;
					// Hiding starts once the remaining distance is within hideDistance. For
					// example, 300 ms left of a 1500 ms travel over 10 units is 2 units. The
					// hidden flag makes the fade run once.
					if (hiding && !hidden && TimeToDistance(hitTime - songPosition) <= hideDistance)
					{
						sprite.DOFade(0f, hideLength);
						transform.DOScale(1.3f, hideLength);
						hidden = true;
					}
					if (side == Side.Left) {
						sprite.flipX = true;
					} else {
						sprite.flipX = false;
					}
					if (WithinHitRange(hitTime) && isCircleVisible) {
						staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, 0.5f);
						shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, 1f);
					}
					else if(isCircleVisible) {
						staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, 0.2f);
						shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, 0.4f);
					}

					// After 60% progress, the first frame only records circleTime. Later frames
					// shrink the circle from 3.6 to 1.35 as the song moves from circleTime to
					// hitTime.
					if (GetSongProgress(hitTime) > progressCircleStart && !hiding) {
						if (!isCircleVisible) {
							isCircleVisible = true;
							circleTime = controller.songTracker.Position;
						}
						else {
							float circleProgress = GetSongProgress(circleTime, hitTime);
							shrinkCircle.transform.localScale = Vector3.Lerp(3.6f * Vector3.one, 1.35f * Vector3.one, circleProgress);
						}
					}

					break;
				case State.Dead:
					if (hiding) {
						// A dead hidden note gets its original colour back so it is visible while
						// flying off.
						sprite.color = defaultColor;
					}
				break;
			}
		}

		private void RhythmUpdate()
		{
			switch (state)
			{
				case State.Moving:
					RhythmUpdate_Moving();
				break;
				case State.Dead:
					RhythmUpdate_Dead();
				break;
			}

		}

		private void RhythmUpdate_Moving()
		{
			if (twinNote)
			{
				// The bar is stretched to the world distance to the linked twin, so twin notes
				// need linkedTwin set.
				twinBar.transform.localScale = new Vector3(0.25f, Vector3.Distance(transform.position, linkedTwin.position), 1f);
			}
			if (WithinHitRange(hitTime) || controller.showingTutorial)
			{
				// During a tutorial, only notes listed in missedPauseNotes go further, even
				// outside the hit range.
				if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this)) {
					return;
				}

				if (!hidden) {
					sprite.color = withinRangeColor;
				}
				if (twinNote && player.input.any) {
					twinBar.color = new Color(twinBar.color.r, twinBar.color.g, twinBar.color.b, 0f);
				}
				if (IsSwungAt())
				{
					// The integer Random.Range(-1, 1) returns -1 or 0, so each hit animation plays
					// about half the time.
					if (Random.Range(-1, 1) < 0)
					{
						if (height == Height.Top)
						{
							animator.Play("DefaultBaseEnemyAirHit1");
						}
						else
						{
							animator.Play("DefaultBaseEnemyGroundHit1");
						}
					}
					else if (height == Height.Top)
					{
						animator.Play("DefaultBaseEnemyAirHit2");
					}
					else
					{
						animator.Play("DefaultBaseEnemyGroundHit2");
					}
					sprite.color = defaultColor;
					RhythmCamera.Shake(0.01f, 0.01f);
					CountHit();
					// From the next RhythmUpdate, the death motion in the base class takes over.
					state = State.Dead;
					ParticleEffects hit = Instantiate (hitEffect, transform.position, Quaternion.identity);
					if(side == Side.Left) {
						hit.flip = true;
					}
				}

			} else if (PastHitRange() && !isPast) {
				CountMiss();
				sprite.DOFade(0f, hideLength);
				if (PlayerCanHit()) { // Die immediately if the player CAN hit it. This is so that it doesn't get in the way
					Destroy(gameObject);
				}
				// isPast stops the miss from being counted again on later frames while the note
				// still exists.
				isPast = true;
			}
		} 


		private void TempGraphics()
		{

		}
	}
}
