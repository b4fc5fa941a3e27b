/*
 * Base for enemy notes that can be struck and then fly off as dead. Init sets a randomized
 * knockback velocity pointing away from the note's side. Once a subclass reports the note as dead,
 * it calls RhythmUpdate_Dead each frame. That method first waits out a short hit pause, then
 * applies velocity, gravity and spin until deathTimer runs out and the object is destroyed. For
 * the last note of a finished song, the pause can start a slow-motion camera effect that the later
 * phase undoes, and finalEffect links the two phases.
 */
using UnityEngine;

using DG.Tweening;

namespace Rhythm
{
	public abstract class BaseKillableNote : BaseNote
	{
		//====================
		// Public Fields/Props
		//====================
		[HideInInspector]
		public Vector3 velocity = Vector3.zero;

		[HideInInspector]
		public Vector3 rotation = Vector3.zero;

		[HideInInspector]
		public bool finalEffect;

		private float hitPause = 0.05f;

		[HideInInspector]
		public float deathTimer = 1f;

		/// <summary>
		/// Each subclass answers this from its own state machine.
		/// </summary>
		public abstract bool dead
		{
			get;
		}

		public bool upcoming
		{
			get
			{
				// True only while the controller's upcoming map holds this note as a value;
				// IsSwungAt depends on it.
				return controller.upcoming.ContainsValue(this);
			}
		}

		//=================
		// Protected Fields
		//=================
		protected bool twinNote;

		protected Transform linkedTwin;

		//==============
		// Public Methods
		//==============
		public void Init
		(
			NoteInfo info,
			RhythmController controller,
			GameObject group,
			bool twin = false,
			Transform _linkedTwin = null
		)
		{
			// first, initialize base
			base.Init(info, controller, group);

			// The knockback is chosen at Init, before any hit, so its direction depends only on
			// the side at spawn.
			velocity = GetDeathKnockback();

			twinNote = twin;

			linkedTwin = _linkedTwin;
		}




		public bool IsSwungAt()
		{
			// All three must hold: the note is upcoming, current input can reach its height, and a
			// swing at that height has not already landed.
			return upcoming && PlayerCanHit() && PlayerSwung();
		}

		//=================
		// Protected Methods
		//=================

		protected void RhythmUpdate_Dead()
		{
			// hitPause starts at 0.05 s and is never reset, so the freeze before the note flies
			// happens once per note.
			if (hitPause > 0f) {
				hitPause -= Time.deltaTime;
				// Slow motion starts only while the note is still rising fast, has not been
				// applied yet, and time is not already slowed to about 0.2.
				if (final && velocity.y > 5f && !finalEffect && Time.timeScale > 0.21) {
					controller.song.hitLast = true;
					if (controller.finalHitSlowmo) {
						RhythmCamera.ZoomOffset(1.5f, 0.005f);
						RhythmCamera.RotOffset(-4f * side.GetFlipScalar(), 0.005f);
						QuaroRaController.SetTimeScale(0.2f, 0.0f);
						finalEffect = true;
					}
				}
			} else {
				// Zoom, rotation and time scale are restored once upward speed falls to 5 or less;
				// the 0.9 check skips this if time has already been restored.
				if (final && velocity.y <= 5f && finalEffect && Time.timeScale < 0.9) {
					RhythmCamera.ZoomOffset(-1.5f, 0.25f);
					RhythmCamera.RotOffset(4f * side.GetFlipScalar(), 0.25f);
					QuaroRaController.SetTimeScale(1f, 0.0f);
					finalEffect = false;
				}
				// Horizontal speed is pulled toward 2 units in the direction opposite the flip
				// scalar at 80 units/s². With a flip scalar of 1, x goes from -20 to -2, which
				// takes about 0.23 s.
				velocity = Vector3.MoveTowards(velocity, new Vector3(2f * -side.GetFlipScalar(), velocity.y), 80 * Time.deltaTime);
				transform.localPosition += new Vector3(velocity.x * Time.deltaTime, velocity.y * Time.deltaTime);
				// Gravity is applied after the move, so this frame's position uses the velocity
				// from before this frame's fall.
				velocity.y -= gravity * Time.deltaTime;
				rotation.z -= Time.deltaTime * 5f * side.GetFlipScalar();
				transform.Rotate(this.rotation * (Time.deltaTime * 80f));
				// deathTimer starts at 1 s and counts down only after the hit pause.
				deathTimer -= Time.deltaTime;
				if (deathTimer <= 0f) {
					Destroy(gameObject);
				}
			}
		}

		protected void DoStunKnockback()
		{
			// The note snaps near its target at its height offset, shifted 0.3 by side, then
			// tweens vertically by a random 0.4–0.7 over 0.05 s in the sign given by the player's
			// height.
			transform.localPosition = targetPoint + height.GetNoteOffset(.5f, controller.heightOffset) + side.GetFlipVector(0.3f);
			transform.DOLocalMove(
				transform.localPosition + new Vector3(0f, player.height.GetKnockbackSign() * Random.Range(0.4f, 0.7f), 0f),
				0.05f
			);
		}

		protected Vector3 GetDeathKnockback()
		{
			// x is 20–21 units against the flip direction and y is 16–16.8 upward. With a flip
			// scalar of 1, x falls between -21 and -20.
			return new Vector3() {
				x = -20f * Random.Range(1f, 1.05f) * side.GetFlipScalar(),
				y = 16f * Random.Range(1f, 1.05f),
				z = 0f
			};
		}
	}
}
