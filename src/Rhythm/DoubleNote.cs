/*
 * Two-hit enemy note. The first swing in the hit window stuns it. Pushback moves hitTime to the
 * NoteInfo end time, height flips to the opposite lane, and the note spins near the target with a
 * vertical offset driven by hitVel, set so it arrives near the new lane's offset at the new
 * hitTime. A second swing scores a single hit at initialHeight using the worse of the two attack
 * results, then switches to Dead for the base class death motion. Missing either swing counts a
 * miss at initialHeight.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;

namespace Rhythm
{
    public class DoubleNote : BaseKillableNote
	{
        //===============
        // Private Fields
        //===============

		[TooltipAttribute("The time in seconds that it will take for this note to reach its second point")]
		public float travelTime = 0.15f;

        [HeaderAttribute("Misc.")]
		[SpaceAttribute(2f)]
        public SpriteRenderer sprite;

		public SpriteRenderer staticCircle;

        public SpriteRenderer shrinkCircle;

		[HideInInspector]
		public Animator animator;

		public List<ParticleEffects> hitEffects;

		public List<ParticleEffects> weakHitEffects;

		private State state;

		private Color defaultColor;

		private float prevSongProgress;

		private float stunnedTravelDistance;

		private Height prevHeight;

		private AttackInfo worstAttack;

		private float progressCircleStart = 0.6f;

		[HideInInspector]
		public bool isStunned;



		[HideInInspector]
		public float prevTime;

		[HideInInspector]
		public float endTime;

		private float hitVel;
		
		private float currentHitOffset;

		private enum State
		{
			Moving,
			Stunned,
			Dead
		}

		//===============
        // Public Methods
        //===============

		public override bool dead => state == State.Dead;

		/// <summary>
		/// Offset of the lane the first hit came from, raised by 1 unit, the same lift the stunned
		/// y position uses.
		/// </summary>
		private Vector3 prevHeightOffset => controller.GetHeightOffset(prevHeight) + new Vector3(0, 1, 0);

		/// <summary>
		/// Before the first hit, prevTime equals hitTime, so this is 0. After Pushback it is end
		/// time minus first hit time; for example, 5000 to 5600 gives 600, and the medium and short
		/// progresses reach 1 after 150 and 60 ms.
		/// </summary>
		public float spanTime => hitTime - prevTime;

		public float curveProgress => (controller.songTracker.Position - prevTime) / spanTime;

		public float curveProgressMedium => (controller.songTracker.Position - prevTime) / (spanTime * 0.25f);

		public float curveProgressShort => (controller.songTracker.Position - prevTime) / (spanTime * 0.1f);

		float currentAngle = 0f;

		float circleTime;

		bool isCircleVisible;

		ParticleEffects weakHitEffect => weakHitEffects[Random.Range(0, weakHitEffects.Count)];

		ParticleEffects hitEffect => hitEffects[Random.Range(0, hitEffects.Count)];

		public void Init
			(
			NoteInfo info,
			RhythmController controller,
			GameObject group
			)
		{
			base.Init(info, controller, group);

			// endTime is when the second hit is due.
			endTime = info.GetEndTime();
		}

		//===============
        // Unity Methods
        //===============
		private void Start()
		{
			// prevTime starts equal to hitTime, so the circle and the range checks first track the
			// first hit.
			prevTime = hitTime;
			prevHeight = height;
			animator = sprite.GetComponent<Animator>();
			defaultColor = sprite.color;
		}

		override public bool ShouldUnpause()
		{
			return state == State.Dead;
		}

		private void RhythmUpdateBegin()
		{
			switch (state)
			{
				case State.Moving:
					transform.localPosition = GetSongTransformPosition(songProgress) + heightOffset;
					if (side == Side.Left) {
						sprite.flipX = true;
					} else {
						sprite.flipX = false;
					}
					// The circle brightens when either the first or the second hit time is within
					// range.
					if ((WithinHitRange(hitTime) || WithinHitRange(prevTime)) && isCircleVisible) {
						staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, 0.5f);
						shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, 1f);
					}
					else if(isCircleVisible) {
						staticCircle.color = new Color(staticCircle.color.r, staticCircle.color.g, staticCircle.color.b, 0.2f);
						shrinkCircle.color = new Color(shrinkCircle.color.r, shrinkCircle.color.g, shrinkCircle.color.b, 0.4f);
					}

					if (GetSongProgress(prevTime) > progressCircleStart && !hiding) {
						if (!isCircleVisible) {
							isCircleVisible = true;
							circleTime = controller.songTracker.Position;
						}
						else {
							float circleProgress = GetSongProgress(circleTime, prevTime);
							shrinkCircle.transform.localScale = Vector3.Lerp(4f * Vector3.one, 1.5f * Vector3.one, circleProgress);
						}
					}
				break;
				case State.Stunned:

					// The pushback eases out over the first quarter of the span between the two
					// hits.
					float interpolater = Interp.OutCube(curveProgressMedium);

					// hitVel is integrated into the offset and slows at 50 units/s². After
					// Pushback, songProgress measures toward endTime, and the climb freezes once
					// it passes 1.
					currentHitOffset += hitVel * Time.deltaTime;

					if (songProgress > 1f) {
						hitVel = 0;
					}
					else {
						hitVel -= 50f * Time.deltaTime;
					}

					// The y position is the previous lane's offset, plus the 1-unit lift, plus the
					// integrated climb.
					float yOffset = controller.GetHeightOffset(prevHeight).y + 1f + currentHitOffset;

					Vector3 lerpPushbackOffset = Vector3.Lerp(0.1f * Vector3.back, Vector3.zero, interpolater);

						   // -1 * (x^2) + 2x
					float x = (-1 * songProgress * songProgress) + (2 * songProgress);
					float offset = 2 * x;

					if (songProgress < 0.1f) {
						side.GetFlipVector(curveProgressShort * stunnedTravelDistance);
					} else if (songProgress < 0.2f) {
						side.GetFlipVector(0.2f * stunnedTravelDistance + offset * stunnedTravelDistance);
					} else {
						side.GetFlipVector(songProgressInv * stunnedTravelDistance);
					}
					
					// Horizontally the note stays at the target, and the pushback moves from 0.1
					// back to zero.
					transform.localPosition = targetPoint + new Vector3(0f, yOffset, 0f) + lerpPushbackOffset;
					// Spins at 500 degrees per second, with the direction set by side.
					transform.localRotation = Quaternion.AngleAxis((currentAngle += Time.deltaTime * 500f * -side.GetFlipScalar()), Vector3.forward);



					// While stunned, the circle shrinks over the span from the first hit to the
					// second.
					float stunnedCircleProgress = GetSongProgress(prevTime, hitTime);
					shrinkCircle.transform.localScale = Vector3.Lerp(4f * Vector3.one, 1.5f * Vector3.one, stunnedCircleProgress);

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
				case State.Stunned:
					RhythmUpdate_Stunned();
					break;
				case State.Dead:
					RhythmUpdate_Dead();
					break;
			}

		}

		private void RhythmUpdate_Moving()
		{
			if (WithinHitRange() || controller.showingTutorial)
			{
				// This stops the note from be hittable just after a tutorial pause.
				if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this)) {
					return;
				}

				sprite.color = withinRangeColor;
				if (IsSwungAt())
				{

					// Needed to detect the post-knockback hit
					Hit(height);
					isStunned = true;

					animator.Play("DefaultDoubleEnemyScream");

					sprite.color = defaultColor;
						
					// The first hit's result is kept to compare with the second.
					worstAttack = AttackInfo.Hit(info, songPosition);

					// Pushback must run before the height flip and the hitVel calculation, because
					// both read the moved hitTime.
					Pushback();
					prevHeight = height;
					height = height.GetOpposite();

					state = State.Stunned;


					// Converted to seconds. Starting at hitVel and slowing at 50 units/s², the
					// climb covers hitVel·t − 25t². Solving for the lane difference gives this
					// formula. For example, a difference of 2 and t of 0.5 gives 16.5, and
					// 16.5·0.5 − 6.25 = 2.
					float timeDifference = (hitTime - songPosition) / 1000.0f;
					hitVel = ((heightOffset - prevHeightOffset).y + (25f * timeDifference * timeDifference)) / timeDifference;

					// The weaker effect marks the first of the two hits.
					ParticleEffects hit = Instantiate (weakHitEffect, transform.position, Quaternion.identity);
					if(side == Side.Left) {
						hit.flip = true;
					}

					RhythmCamera.SetZoomTarget(1.005f, 0.02f);
					if (side == Side.Left) {
						RhythmCamera.SetRotTarget(-2f, 0.02f);
					} else {
						RhythmCamera.SetRotTarget(2f, 0.02f);
					}
				}

			}
			else if(PastHitRange() && !isPast)
			{
				// A miss clears any camera offsets left from a hit.
				RhythmCamera.SetZoomOffset(0f);
				RhythmCamera.SetRotOffset(0f);
				CountMiss(initialHeight);
				sprite.DOFade(0f, hideLength);
				if (PlayerCanHit()) { // Die immediately if the player CAN hit it. This is so that it doesn't get in the way
					Destroy(gameObject);
				}
				isPast = true;
			}
		} 



		private void RhythmUpdate_Stunned()
		{
			if (WithinHitRange() || controller.showingTutorial)
			{
				// This stops the note from be hittable just after a tutorial pause.
				if (controller.showingTutorial && !controller.missedPauseNotes.Contains(this)) {
					return;
				}

				sprite.color = withinRangeColor;
				if (IsSwungAt())
				{
					// Needed to detect the post-knockback hit
					Hit(height);

					sprite.color = defaultColor;

					RhythmCamera.Shake(0.01f, 0.2f, 0.05f);
					RhythmCamera.SetZoomOffset(0f);
					RhythmCamera.SetRotOffset(0f);

					// The second hit's lateness relative to endTime is scaled by 0.66, so 60 ms
					// late is judged as 39.6 ms. The worse of the two attacks is then scored as a
					// single hit.
					AttackInfo secondHit = AttackInfo.Hit(info, (songPosition - endTime) * 0.66f + endTime, endTime);
					worstAttack = Worst(worstAttack, secondHit);
					CountHit(initialHeight, worstAttack);

					ParticleEffects hit = Instantiate (hitEffect, transform.position, Quaternion.identity);
					if(side == Side.Left) {
						hit.flip = true;
					}


					state = State.Dead;
					
				}
			} 
			else
			{
				// Stunned notes get 50 extra past the window before the miss is counted.
				if (PastHitRange(hitTime + 50))
				{
					RhythmCamera.SetZoomOffset(0f);
					RhythmCamera.SetRotOffset(0f);
					CountMiss(initialHeight);

					Destroy (gameObject);
				}
				else
				{
					// just to force a hit during pause

					if (IsSwungAt())
					{
						// Needed to detect the post-knockback hit
						Hit(height);

						sprite.color = defaultColor;

						RhythmCamera.Shake(0.01f, 0.2f, 0.05f);
						RhythmCamera.SetZoomOffset(0f);
						RhythmCamera.SetRotOffset(0f);

						// A swing after the window but inside the 50 grace still scores, with tier
						// 1 and no bonus.
						AttackInfo secondHit = new AttackInfo(info, songPosition)
						{
							tierOverride = 1,
							bonusOverride = 0
						};
						CountHit(initialHeight, secondHit);

						ParticleEffects hit = Instantiate (hitEffect, transform.position, Quaternion.identity);
						if(side == Side.Left) {
							hit.flip = true;
						}


						state = State.Dead;
						
					}
				}
			}    
		}

		private void Pushback ()
		{
			// The second leg runs from the old hitTime to endTime. stunnedTravelDistance converts
			// that span to path distance; for example, 600 of a 1500 travel over 10 units gives 4.
			prevTime = hitTime;
			hitTime = endTime;
			stunnedTravelDistance = (hitTime - prevTime) / controller.noteTravelMs * distance;
			prevSongProgress = GetSongProgress(prevTime);
		}

	}
}
