/*
 * Shared state and helpers for every note. Init copies timing, lane and side from the NoteInfo,
 * records the spawn position and target point, and parents the note under a group. After that,
 * each frame derives position from the song position as a progress value: 0 at spawnTime, 1 at
 * hitTime. Scoring helpers forward to the controller; each CountHit and CountMiss overload first
 * calls Hit or Miss, then reports an AttackInfo with a height. Subclasses set
 * alteredHeightOffsetOffset to change where spawn-mid notes end up vertically.
 */
using UnityEngine;

using DG.Tweening;

namespace Rhythm
{
	/// <summary>
	/// Base class for all note types.
	/// </summary>
	public abstract class BaseNote : MonoBehaviour {
		//===============
		// Public Fields
		//===============

		[HideInInspector]
		public NoteInfo info;

		/// <summary>
		/// Init must set this before any property that reads it, such as spawnTime, final, player
		/// or songPosition.
		/// </summary>
		[HideInInspector]
		public RhythmController controller;


		/// <summary>
		/// Subclasses may move hitTime later; hitTimeFirst keeps the time from the NoteInfo.
		/// </summary>
		[HideInInspector]
		public float hitTime;

		[HideInInspector]
		public float hitTimeFirst;

		[HideInInspector]
		public int laneIndex;

		[HideInInspector]
		public int noteIndex;

		[HeaderAttribute("Hiding Notes")]


		[System.ObsoleteAttribute("Use hideDistance instead")]
		[Tooltip("The time, on a scale of 0 to 1, at which the note starts hiding")]
		[Range(0, 1)]
		public float hideTime = 0.5f;

		[Tooltip("The distance at which the note starts hiding")]
		public float hideDistance = 0.5f;

		[Tooltip("The amount of time, in seconds, that the hiding animation will take")]
		public float hideLength = 0.25f;


		[HideInInspector]
		public float speed;

		[HideInInspector]
		public Height height;

		/// <summary>
		/// Keeps the spawn height after a subclass changes height, so scoring can still report the
		/// original lane.
		/// </summary>
		[HideInInspector]
		public Height initialHeight;

		[HideInInspector]
		public Side side;


		[HideInInspector]
		public Vector3 spawnPoint;

		[HideInInspector]
		public Vector3 targetPoint;

		[HideInInspector]
		public Vector3 initialTargetPoint;


		[HideInInspector]
		public bool hiding;


		[HideInInspector]
		public bool dodged;

		[HideInInspector]
		public bool hidden;

		[HideInInspector]
		public bool isPast;







		/// <summary>
		/// Tint that subclasses apply to a note while it is within hit range.
		/// </summary>
		static public readonly Color32 withinRangeColor = new Color32(0xFF, 0x49, 0x72, 0xFF);

		/// <summary>
		/// Downward acceleration, in local units per second squared, used by dead notes.
		/// </summary>
		static public readonly float gravity = 65f;

		abstract public bool ShouldUnpause();

		/// <summary>
		/// Straight path length from spawn to target; TimeToDistance scales times by it.
		/// </summary>
		public float distance
		{
			get
			{
				return Vector3.Distance(spawnPoint, targetPoint);
			}
		}

		public float spawnTime
		{
			get
			{
				// The note appears noteTravelMs before hitTime. For example, a hitTime of 5000 and
				// a travel time of 1500 give 3500.
				return hitTime - controller.noteTravelMs;
			}
		}

		public bool final
		{
			get
			{
				// True only once the song is over and the controller's next index has reached its
				// total note count.
				return controller.song.over && controller.GetNextIndex() >= controller.totalNoteCount;
			}
		}

		public Vector3 heightOffset
		{
			get
			{
				// Spawn-mid notes use the offset that GetSongTransformPosition updates each frame
				// instead of the lane's fixed offset.
				if (!info.spawnMid)
					return controller.GetHeightOffset(height);
				else
					return alteredHeightOffset;
			}
		}

		//===============
		// Private Fields
		//===============

		private float beat;

		private float beatToLengthRatio;

		private float alteredProgress;

		private int currentStep;

		protected Vector3 alteredHeightOffsetOffset;

		private Vector3 alteredHeightOffset;

		public float songPosition
		{
			get
			{
				return controller.songTracker.Position;
			}
		}

		public float songProgress
		{
			get
			{
				// Unclamped, so the value goes past 1 after hitTime. With spawnTime 3500, hitTime
				// 5000 and position 4250, the result is 0.5.
				return GetSongProgress(hitTime);
			}
		}

		public float songProgressInv
		{
			get
			{
				return 1f - GetSongProgress(hitTime);
			}
		}


		public RhythmPlayer player
		{
			get
			{
				return controller.player;
			}
		}

		/// <summary>
		/// A new Lane is built on every read.
		/// </summary>
		public Lane lane => new Lane()
		{
			height = height,
			side = side
		};

		//==============
		// Public Methods
		//==============
		public void Init(NoteInfo info, RhythmController controller, GameObject group)
		{
			this.info = info;
			this.controller = controller;

			hitTime = info.time;
			hitTimeFirst = info.time;
			// laneIndex and noteIndex are copied from controller counters at the time of Init, so
			// they depend on the order in which notes are initialized.
			laneIndex = controller.GetLaneCount(info.height);
			noteIndex = controller.totalNoteCount;

			height = info.height;
			initialHeight = info.height;
			side = info.side;

			// The spawn point is wherever the note was placed before Init.
			spawnPoint = transform.localPosition;

			// The target is nudged 0.05 forward. Both target fields start equal, but subclasses
			// may later move targetPoint.
			targetPoint = controller.GetTargetPoint(info.side) + 0.05f * Vector3.forward;
			initialTargetPoint = controller.GetTargetPoint(info.side) + 0.05f * Vector3.forward;

			hiding = info.hiding;

			beat = controller.songTracker.BeatLength / 2000;
			beatToLengthRatio = (0.5f * controller.songTracker.BeatLength) / (hitTime - spawnTime);
			alteredProgress = 0;

			// Spawn-mid notes start at the mid-lane offset and blend toward their own lane as they
			// approach.
			alteredHeightOffset = controller.GetHeightOffset(Height.Mid);

			transform.parent = group.transform;
		}



		public float TimeToDistance(float time)
		{
			// Time is taken as a fraction of the travel time, times the path length. For example,
			// 750 out of 1500 over a distance of 10 gives 5.
			return time / controller.noteTravelMs * distance;
		}

		public float GetSongProgress(float hitTime)
		{
			// Measures progress from spawnTime toward the given time, so a later time than the
			// note's own stretches the scale.
			return InverseLerpUnclamped(spawnTime, hitTime, songPosition);
		}

		public float GetSongProgress(float hitTime, float endTime)
		{
			// Returns 0 at the first argument and 1 at endTime, independent of spawnTime.
			return InverseLerpUnclamped(hitTime, endTime, songPosition);
		}

		public Vector3 GetSongTransformPosition(float progress, float xOffset = 0f)
		{
			// Past 1.33 the note is queued for destruction; Unity's Destroy is deferred, so a
			// position is still returned this frame.
			if (progress >= 1.33f) {
				Destroy(gameObject);
			}

			NoteInfo.NoteSpeed noteSpeed = info.speed;
			alteredProgress = progress;
			
			if (info.spawnMid) {
				// Vertical offset blends from mid toward the lane offset plus the subclass extra,
				// using the same progress as the path, so it reaches the lane when progress
				// reaches 1.
				alteredHeightOffset = Vector3.LerpUnclamped(controller.GetHeightOffset(Height.Mid), controller.GetHeightOffset(height) + alteredHeightOffsetOffset, alteredProgress);
			}
			
			Vector3 position = Vector3.LerpUnclamped(spawnPoint, targetPoint, alteredProgress);
			
			// xOffset is mirrored by side through the flip scalar.
			return position + (Vector3.right * (side.GetFlipScalar() * xOffset));
		}

		public AttackInfo Worst(AttackInfo worstAttack, params AttackInfo[] attacks)
		{
			// Compares the attacks using the controller's score.
			return AttackInfo.Worst(controller.score, worstAttack, attacks);
		}
		

		public bool PlayerSwung()
		{
			// A swing counts only if some input is held and no hit has already landed at this
			// note's height.
			return player.input.any && !player.DidHitAtHeight(height);
		}
	
		public bool PlayerCanHit()
		{
			// Mid notes pass regardless of input; Low and Top notes need matching low or top
			// input.
			return (height == Height.Mid || (player.input.anyLow && height == Height.Low) || (player.input.anyTop && height == Height.Top));
		}

		public bool WithinHitRange(float hitTime)
		{
			return controller.WithinHitRange(hitTime);
		}

		public bool WithinHitRange()
		{
			return controller.WithinHitRange(hitTime);
		}

		public bool PastHitRange(float hitTime)
		{
			return controller.PastHitRange(hitTime);
		}

		public bool PastHitRange()
		{
			return controller.PastHitRange(hitTime);
		}

		public void Hit(Height height)
		{
			controller.Hit(height);
		}
		
		public void Hit(bool silent = false)
		{
			controller.Hit(this.height, silent);
		}

		public void Miss()
		{
			controller.Miss();
		}

		public void Show(AttackInfo attack)
		{
			controller.Show(attack);
		}

		public void CountHit()
		{
			Hit(height);
			// The controller's Hit runs before scoring, and the attack is stamped with the current
			// song position.
			controller.CountHit(height, new AttackInfo(info, songPosition));
		}

		public void CountHit(Height height)
		{
			Hit(height);
			controller.CountHit(height, new AttackInfo(info, songPosition));
		}

		public void CountHit(AttackInfo attackInfo)
		{
			Hit(height);
			controller.CountHit(height, attackInfo);
		}

		public void CountHit(Height height, AttackInfo attackInfo)
		{
			Hit(height);
			controller.CountHit(height, attackInfo);
		}

		public void CountHit(float hitTime)
		{
			Hit(height);
			controller.CountHit(height, new AttackInfo(info, songPosition, hitTime));
		}

		public void CountHit(Height height, float hitTime)
		{
			Hit(height);
			controller.CountHit(height, new AttackInfo(info, songPosition, hitTime));
		}



		public void CountMiss()
		{
			Miss();
			// Miss attacks are built with the extra true flag; the overloads that take hitTime
			// also pass it to AttackInfo.
			controller.CountMiss(height, new AttackInfo(info, songPosition, true));
		}

		public void CountMiss(Height height)
		{
			Miss();
			controller.CountMiss(height, new AttackInfo(info, songPosition, true));
		}

		public void CountMiss(AttackInfo attackInfo)
		{
			Miss();
			controller.CountMiss(height, attackInfo);
		}

		public void CountMiss(Height height, AttackInfo attackInfo)
		{
			Miss();
			controller.CountMiss(height, attackInfo);
		}

		public void CountMiss(float hitTime)
		{
			Miss();
			controller.CountMiss(height, new AttackInfo(info, songPosition, true, hitTime));
		}

		public void CountMiss(Height height, float hitTime)
		{
			Miss();
			controller.CountMiss(height, new AttackInfo(info, songPosition, true, hitTime));
		}


		
		/// <summary>
		/// There's a function like this built into Mathf already, but it's clamped
		/// </summary>
		/// <param name="a">starting number</param>
		/// <param name="b">ending number</param>
		/// <param name="value">number to interpolate by</param>
		/// <returns>value, but relative from 0 to 1 scaled by a and b</returns>
		public static float InverseLerpUnclamped(float a, float b, float value)
		{
			// Unclamped, so a=0, b=10, value=15 gives 1.5. When a equals b, float division yields
			// infinity or NaN instead of throwing.
			return (value - a) / (b - a);
		}



	}
}
