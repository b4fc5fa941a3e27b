/*
 * Animates one smoke-ring material over a timed play. Play stamps the start time and can derive
 * the length from a beat. Update turns elapsed time into a 0 to 1 timeline and ends or restarts
 * the play, and LateUpdate writes the result to the material. Each frame the curve maps the
 * timeline to a blend between the first two Values entries, or to disabled when not playing.
 * SetUsingValues lerps every field and pushes it to the shader. The distortion direction is
 * computed once and cached until a Play without acceptRotation clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using Minigames;

public class SmokeRingShaderInstance : MonoBehaviour {
	//leaving so I can set beat ratios
	public float length = 1.0f;
	[SerializeField] protected float beatRatio = 1f;
	/// <summary>
	/// A negative start time marks "not started"; ElapsedTime reports 0 while it is not above zero.
	/// </summary>
	protected float startTime = -1.0f;
	public float StartTime {get {return startTime;} set {startTime = value;} }
	//an option to toggle looping.
	public bool loop;
	//toggle for FMOD beats
	[SerializeField] protected bool useBeatRatio;

	protected Renderer rend;
	protected MeshFilter filter;
	//track if the FX is playing
	public bool play;
	//Debug options to help with developing the FX and skipping "play"
	[Range(0, 1)]
	[SerializeField] protected float timeline;
	[Range(0, 1)]
	protected float usingTimeline;
	[SerializeField] protected AnimationCurve curve;
	[SerializeField] protected float emissionStrength;
	public float scrollSpeed = 1f;

	[SerializeField] protected Vector2 circleOffset = Vector2.zero;
	public float rotationSpeed;
	public Vector2 rotationPassiveRandom = Vector2.zero;
	[SerializeField] protected bool randomRotationOnPlay;
	[SerializeField] protected bool useDistortion;
	[SerializeField] protected Vector2 distortionScrollSpeed;
	public Transform distortionReference;
	//cached distortion direction when we're using a distortion target.
	protected Vector3? distortionVector = null;
	public Vector3 acceptedDistortion = Vector3.zero;
	[SerializeField] protected bool adjustFrustumCulling;
	[SerializeField] protected float adjustedFrustum;

	[SerializeField] protected bool acceptRotation;
	//to be set by the Pooling structs
	public Transform referenceWaypoint;
	[SerializeField] protected bool acceptScaleDistortion;


	public Values disabled;

	public bool UseDistortion {get { return useDistortion; }}
	public bool AcceptRotation {get { return acceptRotation; }}
	public bool AcceptScaleDistortion {get { return acceptScaleDistortion; }}

	//Odin Inspector Data
	public bool isDebug;
	[SerializeField] protected Vector2Int debugPreviewRange;
	/// <summary>
	/// ElapsedPercentage divides by length and clamps to 0 to 1, so length 2 with 0.5 s elapsed
	/// gives 0.25.
	/// </summary>
	protected float ElapsedTime { get { return startTime > 0 ? Time.time - startTime : 0;} }
	protected float ElapsedPercentage { get { return Mathf.Clamp(ElapsedTime / length, 0, 1); } }
	protected int maxRange { get { return values.Count - 1; } }

	[SerializeField] protected List<Values> values;
	[System.Serializable]
	public class Values {
		public Color color;
		public Vector3 scale;
		public float outSize;
		public float outScale;
		public float outMagnitude;
		public float inSize;
		public float inScale;
		public float inMagnitude;
		public float distortMagnitude;

		public bool showOdin;
		public bool yesImSure;
		public Renderer rend;
		/// <summary>
		/// Copies the live material values and scale into this entry only while yesImSure is set,
		/// then clears it, so each confirmation copies once. distortMagnitude is not read, and rend
		/// must be assigned first, which SetDebug does.
		/// </summary>
		public void CopyFromShader() {
			if (!yesImSure)
				return;
			color = rend.material.GetColor("_Color0");
			scale = rend.transform.localScale;
			outSize = rend.material.GetFloat("_OutSize");
			outScale = rend.material.GetFloat("_OutScale");
			outMagnitude = rend.material.GetFloat("_OutMult");
			inSize = rend.material.GetFloat("_InSize");
			inScale = rend.material.GetFloat("_InScale");
			inMagnitude = rend.material.GetFloat("_InMult");
			yesImSure = false;
		}
	}

	/// <summary>
	/// Gives every values entry this object's renderer so CopyFromShader has something to read.
	/// </summary>
	protected void SetDebug() {
		foreach(Values val in values) {
			val.rend = rend;
		}
	}

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so each offset is a whole number from -99
	/// to 98.
	/// </summary>
	protected void RandomizeOffset() {
		Vector2 offset = new Vector2(Random.Range(-99, 99), Random.Range(-99, 99));
		rend.material.SetVector("_TextureOffset", offset);
	}

	protected void OdinSetStart() {
		StartTime = Time.time;
	}

	/// <summary>
	/// The renderer is required: LateUpdate and SetUsingValues use rend on every frame.
	/// </summary>
	protected void Awake() {
		rend = GetComponent<Renderer>();
		filter = GetComponent<MeshFilter>();

		//reset values
		play = false;
	}

	protected void Update() {
		
		// A play flag set from outside without calling Play still has a negative start time, so it
		// is started properly here.
		if (play && startTime < 0f) {
			Play();
		}

		//if we are debugging, display the current timeline value
		usingTimeline = isDebug ? timeline : ElapsedPercentage;

		
		// A non-looping play ends once length has passed; clearing play and startTime makes this
		// frame's LateUpdate switch to the disabled values.
		if (!isDebug && play && ElapsedPercentage >= 1f) {

			if (loop) {
				Play();
			}
			else {
				play = false;
				StartTime = -1f;
			}
		}

	}

	protected void LateUpdate() {
		if (!isDebug && !play) {
			SetUsingValues(disabled, null, 0);
			return;
		}

		// Normal play needs at least two values entries. In debug mode a range with y at or below
		// x shows values[x] alone, for example (2, 2); otherwise it blends values[x] toward
		// values[y].
		Values a = values[0];
		Values b = values[1];
		if (isDebug && (debugPreviewRange.y - debugPreviewRange.x) <= 0) {
			a = values[debugPreviewRange.x];
			b = null;
		}
		else if (isDebug) {
			a = values[debugPreviewRange.x];
			b = values[debugPreviewRange.y];
		}
		// Scrolling is scaled by Time.timeScale, not deltaTime, so it is per frame: scrollSpeed 1
		// moves the offset by 0.001 each frame at normal time scale.
		if (useDistortion) {
			Vector4 distortOffset = rend.material.GetVector("_DistortTextureOffset");
			distortOffset += (Vector4)(distortionScrollSpeed / 1000.0f * Time.timeScale);
			rend.material.SetVector("_DistortTextureOffset", distortOffset);
		}
		Vector4 offset = rend.material.GetVector("_TextureOffset");
		offset.x += scrollSpeed / 1000.0f * Time.timeScale;
		rend.material.SetVector("_TextureOffset", offset);
		// The curve output is the blend factor; a curve value below zero makes SetUsingValues show
		// disabled instead.
		SetUsingValues(a, b, curve.Evaluate(usingTimeline));
		rend.material.SetFloat("_Emission", emissionStrength);
		// Rotation is also per frame and stops when Time.timeScale is 0.
		transform.Rotate(0, 0, rotationSpeed * Time.timeScale);
	}

	public void Play() {
		play = true;
		StartTime = Time.time;
		// Length becomes beatRatio beats. The beat comes from the FMOD downbeat when an event is
		// valid, else from MinigameTeleportMaster.BeatLength if it is not negative, else from the
		// pool's internalBeatLength. For example, 0.5 s beats with ratio 2 give length 1.
		if (useBeatRatio) {
			//use either fmod beat or whatever the FEED integration is giving me.
			if(Audio.FMODEventController.hasValidEvent)
				length = Audio.FMODEventController.secondsPerDownbeat * beatRatio;
			else
				length = MinigameTeleportMaster.BeatLength >= 0f ? MinigameTeleportMaster.BeatLength * beatRatio : SmokeRingPooling.Instance.internalBeatLength * beatRatio;
		}
		
		// Rotation-accepting rings face along referenceWaypoint and return early, so they skip the
		// distortion reset and random rotation; referenceWaypoint must be set before this, as the
		// pool's waypoint play does.
		if (acceptRotation) {
			transform.LookAt(transform.position + referenceWaypoint.up, referenceWaypoint.forward);
			return;
		}
		else if (useDistortion){
			distortionVector = null;
		}
		if (randomRotationOnPlay) {
			RandomizeRotation();
		}
	}

	/// <summary>
	/// Writes the disabled values immediately instead of waiting for LateUpdate.
	/// </summary>
	public void Stop() {
		play = false;
		startTime = -1;
		SetUsingValues(disabled, null, 0);
	}

	/// <summary>
	/// Adds a random spin of -160 to 159 degrees about local z; a non-zero rotationPassiveRandom
	/// also picks a new per-frame rotation speed between its x and y.
	/// </summary>
	protected void RandomizeRotation() {
		int num = Random.Range(-160, 160);
		transform.Rotate(0, 0, num);
		if (rotationPassiveRandom != Vector2.zero) {
			rotationSpeed = Random.Range(rotationPassiveRandom.x, rotationPassiveRandom.y);
		}
	}

	/// <summary>
	/// A negative lerpTime replaces both sets with disabled. Without setB, setA is used as it is;
	/// otherwise each field lerps, and these Lerp calls clamp lerpTime to 0 to 1.
	/// </summary>
	protected void SetUsingValues(Values setA, Values setB = null, float lerpTime = 0f) {
		if (lerpTime < 0f) {
			setA = disabled;
			setB = null;
			lerpTime = 0f;
		}


		Color col;
		Vector3 scale;
		float outSize;
		float outScale;
		float outMagnitude;
		float inSize;
		float inScale;
		float inMagnitude;
		// Stays zero when distortion is off, so the direction written below would be scaled to
		// nothing.
		float distortMag = 0f;
		//val should always be available
		//setup vals
		if (setB == null) {
			col = setA.color;
			scale = setA.scale;
			outSize = setA.outSize;
			outScale = setA.outScale;
			outMagnitude = setA.outMagnitude;
			inSize = setA.inSize;
			inScale = setA.inScale;
			inMagnitude = setA.inMagnitude;
			if (useDistortion)
				distortMag = setA.distortMagnitude;
		}
		else {
			col = Color.Lerp(setA.color, setB.color, lerpTime);
			scale = Vector3.Lerp(setA.scale, setB.scale, lerpTime);
			outSize = Mathf.Lerp(setA.outSize, setB.outSize, lerpTime);
			outScale = Mathf.Lerp(setA.outScale, setB.outScale, lerpTime);
			outMagnitude = Mathf.Lerp(setA.outMagnitude, setB.outMagnitude, lerpTime);
			inSize = Mathf.Lerp(setA.inSize, setB.inSize, lerpTime);
			inScale = Mathf.Lerp(setA.inScale, setB.inScale, lerpTime);
			inMagnitude = Mathf.Lerp(setA.inMagnitude, setB.inMagnitude, lerpTime);
			if (useDistortion)
				distortMag = Mathf.Lerp(setA.distortMagnitude, setB.distortMagnitude, lerpTime);
		}
		rend.material.SetColor("_Color0", col);
		transform.localScale = scale;

		//outer circle
		rend.material.SetFloat("_OutSize", outSize);
		rend.material.SetFloat("_OutScale", outScale);
		rend.material.SetFloat("_OutMult", outMagnitude);

		//inner circle
		rend.material.SetFloat("_InSize", inSize);
		rend.material.SetFloat("_InScale", inScale);
		rend.material.SetFloat("_InMult", inMagnitude);

		rend.material.SetVector("_CircleOffset", circleOffset);
		//distortion
		rend.material.SetInt("_UseDistortion", useDistortion ? 1 : 0);
		if (useDistortion) {
			//and calculate
			if (distortionVector == null) {
				//not very optimal, but i'll cache that.
				if (distortionReference == null && SmokeRingPooling.Instance.findPlayer && Minigames.MinigameTeleportMaster.Instance != null) {
					// When no reference is set and the pool's findPlayer is on, this falls back to
					// the player motor from MinigameTeleportMaster; the found transform is kept in
					// distortionReference for later plays.
					KinematicCharacterController.KinematicCharacterMotor player = Minigames.MinigameTeleportMaster.Instance.playerMotor;
					distortionReference = player.transform;
				}
				// Points from this ring to the reference, or along transform.up when there is
				// none.
				Vector3 distorting = (distortionReference != null ? distortionReference.position : transform.position + transform.up) - transform.position;
				Vector3 direction = distorting;
				// The adjustment swaps y and z and negates the new y, so (1, 2, 3) becomes (1, -3,
				// 2).
				if (SmokeRingPooling.Instance.adjustDistortForBlender) {
					direction.y = distorting.z * 1.0f;
					direction.z = distorting.y * 1.0f;
					direction.y *= -1;
				}
				distortionVector = direction;
			}
			//the rest always needs updating.
			rend.material.SetVector("_DistortDirection", distortionVector.Value * distortMag);

			// Recentres the shared mesh bounds as a cube of side adjustedFrustum, halfway between
			// the main camera's near and far planes, which keeps them in front of the camera;
			// since sharedMesh is changed, every renderer using that mesh gets these bounds.
			if (adjustFrustumCulling) {
				Transform cam = Camera.main.transform;
				float camDist = (Camera.main.farClipPlane - Camera.main.nearClipPlane) / 2;
				Vector3 camCenter = cam.position + (cam.forward * camDist);

				filter.sharedMesh.bounds = new Bounds(camCenter, Vector3.one * adjustedFrustum); 
			}
		}
	}
}
