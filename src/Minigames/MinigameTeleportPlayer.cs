/*
 * Provides static entry points that forward to the single instance registered in Start, so every
 * static call relies on Start having already run. While the minigame is on it hides the root
 * sprite and shows a separate animated sprite. It plays jump, attack and landing clips. It can
 * slow the animator and later restore it, and it can run a two-stage squash-and-stretch tween
 * along a jump direction.
 */
using UnityEngine;
using Rhythm;
using DG.Tweening;

namespace Minigames {
	public class MinigameTeleportPlayer : MonoBehaviour {
		public static MinigameTeleportPlayer Instance { get; private set; }
		[SerializeField] private SpriteRenderer rootRender;
		[SerializeField] private GameObject teleSprite;
		[SerializeField] private Transform scaleAnchor;
		private Vector3 stretchVector;
		[SerializeField] private float stretchTime = 0.5f;
		[SerializeField] private float stretch2Ratio;
		[SerializeField] private Vector3 stretch1;
		[SerializeField] private Vector3 stretch2;
		private bool useStretch = true;			// If this script becomes useful outside of this application, make bool local and allow accessible
		/// <summary>
		/// A negative value means no speed is saved. AnimSpeed stores the animator's speed on the
		/// first override and restores it when given a negative speed.
		/// </summary>
		private float previousAnimSpeed = -1f;

		public static void Toggle( bool state ) {
			Instance.SetState( state );
		}
		public static void PlayAnim( string clip ) {
			Instance.Anim.Play( clip );
		}
		public static void SetJump( bool isAttack, int specific ) {
			Instance.Jump( isAttack, specific );
		}
		public static void SetLand() {
			Instance.Land();
		}
		public static void SetAnimSpeed( float speed ) {
			Instance.AnimSpeed( speed );
		}
		public static void SetStretch( Vector3 vector ) {
			Instance.Stretch( vector );
		}

		/// <summary>
		/// The animator is looked up with GetComponent on every access rather than cached.
		/// </summary>
		public Animator Anim { get { return teleSprite.GetComponent<Animator>(); } }
		private SpriteRenderer TeleRender { get { return teleSprite.GetComponent<SpriteRenderer>(); } }

		private void Start() {
			Instance = this;
		}
		private void LateUpdate() {			// If there is stretching the order of LateUpdate for this script and player motor matter
			TeleRender.flipX = rootRender.flipX;
			// Keeps the scale anchor facing the main camera every frame, with stretchVector
			// feeding the up hint so the stretch axis follows the last jump direction.
			scaleAnchor.LookAt( Camera.main.transform.position, scaleAnchor.transform.position + stretchVector );
		}
		public void SetState( bool state ) {
			if( state ) {
				rootRender.enabled = false;
				teleSprite.SetActive( true );
				Anim.Play( "BeatCombatIntro" );
			}
			else {
				rootRender.enabled = true;
				teleSprite.SetActive( false );
			}
		}
		public void Jump( bool isAttack, int specific ) {
			string clip = "BeatCombatJumpFastUp";
			// Random.Range(0, 10) + 1 yields 1 to 10, formatted to two digits; for example, 7
			// becomes "BeatCombatAttack07". An attack with specific equal to 0 matches neither
			// branch and keeps the jump clip.
			if( isAttack && specific < 0 ) clip = "BeatCombatAttack" + ( UnityEngine.Random.Range( 0, 10 ) + 1 ).ToString( "00" );
			else if( isAttack && specific > 0 ) clip = "BeatCombatAttack" + specific.ToString( "00" );
			Anim.Play( clip );
		}
		public void Land() {
			Anim.Play( MinigameTeleportMaster.LandAnim );
		}
		public void AnimSpeed( float speed ) {
			// Example: with speed 1, AnimSpeed(0.3) saves 1 and sets 0.3. A second positive call
			// keeps the saved 1, and AnimSpeed(-1) restores 1 and clears the saved value.
			if( previousAnimSpeed < 0 ) previousAnimSpeed = Anim.speed;
			if( speed < 0 ) {
				Anim.speed = previousAnimSpeed;
				previousAnimSpeed = -1;
			}
			else Anim.speed = speed;
		}
		public void Stretch( Vector3 vector ) {
			if( !useStretch ) return;
			stretchVector = vector;
			// Snaps to stretch1, tweens to stretch2 over stretchTime, then eases back to unit
			// scale over stretchTime * stretch2Ratio; for example, 0.5 * 0.4 gives 0.2 s.
			scaleAnchor.transform.localScale = stretch1;
			scaleAnchor.DOScale( stretch2, stretchTime ).SetEase( Ease.InCubic ).OnComplete( () => {
				scaleAnchor.DOScale( Vector3.one, stretchTime * stretch2Ratio ).SetEase( Ease.InCubic );
			} );
		}
	}
}
