/*
 * Pools three sets of smoke-ring effects (waypoint rings, plain positional rings and indicators)
 * and plays them through static calls on a single Instance. Start sets Instance and runs Init.
 * Update calls Init every frame, but it returns at once after its first full run. Init can clone
 * the first entry of each list spawnAmount times, points every SmokeRing at this pool and fills
 * round-robin queues. Each play call dequeues the oldest ring, places and plays it, then
 * re-enqueues it. SmokeRing finds its child shader instances, particle systems and flares on first
 * use and caches them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Minigames;
/*
Global class that pools the smoke ring VFX. The idea is to create several multiples of a "dynamic" VFX, then play them off of script.

It's meant to auto-initialize. Variables for preferences can probably be changed during runtime.
*/
public class SmokeRingPooling : MonoBehaviour {
	//The Structs which store data if we need to rewrite them, as well as initialize and see GameObject/transform easier, but their behavior resides in THIS CLASS.
	[SerializeField] private List<SmokeRing> smokeRings = new List<SmokeRing>();
	[SerializeField] private List<SmokeRing> boringRings = new List<SmokeRing>();
	[SerializeField] private List<SmokeRing> smokeIndicators = new List<SmokeRing>();
	//Playing logic
	public float internalBeatLength = 1.0f;
	//queue of all structs. Queues = "take one, then enqueue it at the back"
	private Queue<SmokeRing> smokeQueue = new Queue<SmokeRing>();
	/// <summary>
	/// The queues hold struct copies of the list entries, and the cached component lists live in
	/// the copies that are re-enqueued, not in the list entries.
	/// </summary>
	private Queue<SmokeRing> boringQueue = new Queue<SmokeRing>();
	private Queue<SmokeRing> smokeIndicatorQueue = new Queue<SmokeRing>();

	public bool findPlayer = true;
	private Transform playerTransform;
	public Transform customDistortTarget;
	/// <summary>
	/// Read by SmokeRingShaderInstance when it works out the distortion direction, where it swaps
	/// the y and z axes.
	/// </summary>
	public bool adjustDistortForBlender = true;
	/// <summary>
	/// Both flare flags are read by SmokeRing.PlayFlare: the first gates the flare, the second
	/// picks where it is placed.
	/// </summary>
	public bool playFlare = true;
	public bool flareOnPlayer = true;

	public bool spawnDuringInit;
	public int spawnAmount = 1;
	private bool initialized;

	//Static Script Logic
	
	static public SmokeRingPooling Instance {get; private set;}

	/// <summary>
	/// These static entry points all go through Instance, so Start must have run on a pool first;
	/// until then Instance is null.
	/// </summary>
	static public void PlaySmoke(List<MinigameTeleportMaster.WaypointData> waypoints, int previous, int current) {
		Instance.UseQueuedSmoke(waypoints, previous, current);
	}
	static public void PlaySmoke(Vector3 position) {
		Instance.UseQueuedSmoke(position);
	}
	static public void PlaySmoke(Transform target) {
		Instance.UseQueuedSmoke(target);
	}
	static public void PlayIndicator(Vector3 position) {
		Instance.UseQueuedIndicator(position);
	}
	/// <summary>
	/// ring here is a copy of the list entry, so the Init inside Stop collects the child components
	/// again on each call instead of using the queued caches.
	/// </summary>
	static public void StopIndicators() {
		foreach (SmokeRing ring in Instance.smokeIndicators){
			ring.Stop();
		}
	}

	private void Start() {
		Instance = this;
		Init();
	}

	/// <summary>
	/// Keeps retrying initialisation; once initialized is set this costs one check per frame.
	/// </summary>
	private void Update() {
		Init();
	}

	private void Init() {
		if (initialized)
			return;

		// The object tagged Player is looked up only when no transform is cached and findPlayer is
		// on; if none exists the field stays null.
		if (!playerTransform && findPlayer) {
			GameObject obj = GameObject.FindGameObjectWithTag("Player");
			if (obj != null)
				playerTransform = obj.transform;
		}

		//Clear all queues
		smokeQueue.Clear();
		//Generate queue
		if (spawnDuringInit) {
			// Each loop clones element 0 of its list under this object, so each list needs at
			// least one authored entry; spawnAmount 3 with one authored ring gives four rings.
			for (int i = 0; i < spawnAmount; i++) {
				SmokeRing ring = new SmokeRing();
				ring.transform = Instantiate(smokeRings[0].transform.gameObject, this.transform).transform;
				smokeRings.Add(ring);
			}
			for (int i = 0; i < spawnAmount; i++) {
				SmokeRing ring = new SmokeRing();
				ring.transform = Instantiate(boringRings[0].transform.gameObject, this.transform).transform;
				boringRings.Add(ring);
			}
			for (int i = 0; i < spawnAmount; i++) {
				SmokeRing ring = new SmokeRing();
				ring.transform = Instantiate(smokeIndicators[0].transform.gameObject, this.transform).transform;
				smokeIndicators.Add(ring);
			}
		}
		// SmokeRing is a struct, so each entry is copied, changed and written back; assigning
		// pooling to a foreach variable would not compile.
		for (int i = 0; i < smokeRings.Count; i++) {
			SmokeRing ring = smokeRings[i];
			ring.pooling = this;
			smokeRings[i] = ring;
		}
		for (int i = 0; i < boringRings.Count; i++) {
			SmokeRing ring = boringRings[i];
			ring.pooling = this;
			boringRings[i] = ring;
		}
		for (int i = 0; i < smokeIndicators.Count; i++) {
			SmokeRing ring = smokeIndicators[i];
			ring.pooling = this;
			smokeIndicators[i] = ring;
		}
		//now fill it up
		foreach (SmokeRing ring in smokeRings) {
			smokeQueue.Enqueue(ring);
		}
		foreach (SmokeRing ring in boringRings) {
			boringQueue.Enqueue(ring);
		}
		foreach (SmokeRing indic in smokeIndicators) {
			smokeIndicatorQueue.Enqueue(indic);
		}

		initialized = true;
	}

	/// <summary>
	/// Dequeue then Enqueue gives a round robin: with four rings, calls 1 to 4 use each ring once
	/// and call 5 restarts the first, even if it is still playing. An empty queue makes Dequeue
	/// throw.
	/// </summary>
	private void UseQueuedSmoke(List<MinigameTeleportMaster.WaypointData> waypoints, int previous, int current) {
		SmokeRing smokeRing = smokeQueue.Dequeue();
		smokeRing.transform.position = waypoints[previous].position;
		smokeRing.Play(waypoints, previous, current);
		
		smokeQueue.Enqueue(smokeRing);
	}

	/// <summary>
	/// Uses the plain pool and Play(position) without extras, so only the shader rings play, with
	/// no particles or flare.
	/// </summary>
	private void UseQueuedSmoke(Vector3 position) {
		SmokeRing smokeRing = boringQueue.Dequeue();
		smokeRing.transform.position = position;
		smokeRing.Play(position);
		
		boringQueue.Enqueue(smokeRing);
	}

	/// <summary>
	/// Leaves the ring where it is; only rings with distortion enabled receive the target.
	/// </summary>
	private void UseQueuedSmoke(Transform target) {
		SmokeRing smokeRing = smokeQueue.Dequeue();
		smokeRing.Play(target);
		
		smokeQueue.Enqueue(smokeRing);
	}

	/// <summary>
	/// Indicators play only their shader rings, since extras stays false.
	/// </summary>
	private void UseQueuedIndicator(Vector3 position) {
		SmokeRing smokeRing = smokeIndicatorQueue.Dequeue();
		smokeRing.Play(position);
		
		smokeIndicatorQueue.Enqueue(smokeRing);
	}

	//Structs are simple:
	[System.Serializable]
	public struct SmokeRing {
		//Inspector data to send particles to
		public Transform transform;
		
		[HideInInspector]
		public Transform playerTransform;
		//store these objects as an actual object it can reference when functioning without calling findobjectsby over every frame.
		private List<SmokeRingShaderInstance> rings;
		private List<ParticleSystem> particles;
		private List<FXFlareControl> flare;
		[HideInInspector]
		public SmokeRingPooling pooling;

		/// <summary>
		/// Rings that accept rotation get the previous waypoint's transform, which their own Play
		/// uses to orient themselves with LookAt.
		/// </summary>
		public void Play(List<MinigameTeleportMaster.WaypointData> waypoints, int previous, int current) {
			Init();
			//rings
			foreach (SmokeRingShaderInstance ring in rings) {
				if (ring.AcceptRotation) {
					ring.referenceWaypoint = waypoints[previous].transform;
				}
				ring.Play();
			}
			//particles
			foreach (ParticleSystem p in particles) {
				p.Play();
			}

			PlayFlare();
		}

		/// <summary>
		/// transform is a reference, so moving it moves the shared scene object even though this
		/// struct is a copy; particles and flare run only when extras is true.
		/// </summary>
		public void Play(Vector3 position, bool extras = false) {
			Init();
			//rings
			transform.position = position;
			foreach (SmokeRingShaderInstance ring in rings) {
				ring.Play();
			}

			if (!extras)
				return;

			//particles
			foreach (ParticleSystem p in particles) {
				p.Play();
			}
			PlayFlare();
		}

		public void Play(Transform distortionTarget) {
			Init();
			//rings
			foreach (SmokeRingShaderInstance ring in rings) {
				if (ring.UseDistortion) {
					ring.distortionReference = distortionTarget;
				}
				ring.Play();
			}
			//particles
			foreach (ParticleSystem p in particles) {
				p.Play();
			}

			PlayFlare();
		}

		public void Stop() {
			Init();
			foreach (SmokeRingShaderInstance ring in rings) {
				ring.Stop();
			}
		}

		/// <summary>
		/// With flareOnPlayer each flare's grandparent moves to MinigameTeleportMaster.Anchor,
		/// otherwise to this ring's position; null entries are skipped, and each flare needs two
		/// parent levels above it.
		/// </summary>
		public void PlayFlare() {
			if (pooling == null) {
				Debug.Log("Pooling inside SmokeRing is null");
			}
			if (!pooling.playFlare)
				return;

			foreach (FXFlareControl f in flare) {
				if(f != null && pooling.flareOnPlayer) {
					f.transform.parent.parent.position = MinigameTeleportMaster.Anchor;
					f.Play();
				}
				else if (f != null && !pooling.flareOnPlayer) {
					f.transform.parent.parent.position = transform.position;
					f.Play();
				}
			}
		}

		/// <summary>
		/// A cache is searched for only while it is empty, so a ring with no children of some type
		/// searches again on every play.
		/// </summary>
		public void Init() {
			if (rings == null)
				rings = new List<SmokeRingShaderInstance>();
			if (rings.Count < 1) {
				foreach (SmokeRingShaderInstance ring in transform.GetComponentsInChildren<SmokeRingShaderInstance>()) {
					rings.Add(ring);
				}
			}
			if (particles == null)
				particles = new List<ParticleSystem>();
			if (particles.Count < 1) {
				foreach (ParticleSystem p in transform.GetComponentsInChildren<ParticleSystem>()) {
					particles.Add(p);
				}
			}
			if (flare == null)
				flare = new List<FXFlareControl>();
			if (flare.Count < 1) {
				foreach(FXFlareControl f in transform.GetComponentsInChildren<FXFlareControl>()) {
					flare.Add(f);
				}
			}
		}

		/// <summary>
		/// Stores the transform on this struct copy only.
		/// </summary>
		public void SetPlayer(Transform player) {
			playerTransform = player;
		}
	}
}
