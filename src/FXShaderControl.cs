using System.Collections.Generic;
using UnityEngine;

public abstract class FXShaderControl : MonoBehaviour {

	/* This is the very abstracted handler class for control for shaders 
	to create a "fx shader" that plays on its own over time. An "fx shader" 
	should be used for UI or gameplay elements that play fire-and-forget. 
	
	To implement an FXShaderControl on its own object, make the class inherit from FXShaderControl and override the
	SetUsingValues(float) function to correctly set the values of the shader along the timeline. */

	protected Renderer rend;
	protected MeshFilter filter;

	//Debug options to help with developing the FX and skipping "play"
	public bool isDebug;

	//The base values of that material/prefab
	[SerializeField] protected Values baseValues;

	//track if the FX is playing
	public bool play;
	//track how long it's been playing
	public float length = 1.0f;
	protected float startTime = -1.0f;
	public float StartTime { get { return startTime; } set { startTime = value; } }
	//an option to toggle looping.
	public bool loop;

	[SerializeField] protected bool useBeatRatio;
	[SerializeField] protected float beatRatio = 1f;


	[Range(0, 1)]
	[SerializeField] protected float timeline;
	[Range(0, 1)]
	protected float usingTimeline;
	[SerializeField] protected Values layer1ValuesA;
	[SerializeField] protected Values layer1ValuesB;

	[SerializeField] protected AnimationCurve curveLayer1;
	[SerializeField] protected AnimationCurve curveLayer2;

	protected float ElapsedTime { get { return startTime > 0 ? Time.time - startTime : 0;} }
	protected float ElapsedPercentage { get { return Mathf.Clamp(ElapsedTime / length, 0, 1); } }

	[SerializeField] public List<Values> values;
	public Values disabled;

	//returns the FXRange's max range
	protected int maxRange { get { return values.Count - 1; } }

	protected void Start() {
		rend = GetComponent<Renderer>();
		filter = GetComponent<MeshFilter>();

		//reset values
		play = false;
	}

	protected void Update() {
		if (play && startTime < 0f) {
			Play();
		}

		//if we are debugging, display the current timeline value
		usingTimeline = isDebug ? timeline : ElapsedPercentage;

		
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
			SetUsingValues(disabled);
			return;
		}
		SetUsingValues(usingTimeline);
	}

	public float AggregateScale() {
		float outvalue = 0;
		for (int i = 0; i < values.Count - 1; i++) {
			outvalue += values[i].relativeScale;
		}
		return outvalue;
	}

	protected void OnValidate() {
		for (int i = 0; i < values.Count; i++) {
			Values val = values[i];
			ValidateValue(ref val);
			values[i] = val;
		}
		Values disabledValues = disabled; 
		ValidateValue(ref disabledValues);
		disabled = disabledValues;

		Values layerA = layer1ValuesA;
		ValidateValue(ref layerA);
		layer1ValuesA = layerA;

		Values layerB = layer1ValuesB;
		ValidateValue(ref layerB);
		layer1ValuesB = layerB;
	}

	//function for matching values along the curve
	protected void ValidateValue(ref Values value) {
		if (value.dontMatchBase) {
			return;
		}
		if (value.ResetToBase && value.YesImSure) {
			value.scale = baseValues.scale;
			value.color = baseValues.color;
			for (int i = 0; i < baseValues.properties.Count; i++) {
				value.properties[i] = baseValues.properties[i];
			}

			value.ResetToBase = false;
			value.YesImSure = false;
		}

		if (value.YesImSure) 
			value.YesImSure = false;

		//fix properties count
		while (value.properties.Count < baseValues.properties.Count) 
			value.properties.Add(new Property());
		while (value.properties.Count > baseValues.properties.Count) 
			value.properties.RemoveAt(value.properties.Count - 1);
	}

	public void Play() {
		play = true;
		StartTime = Time.time;
		if (useBeatRatio)
			length = BeatLength() * beatRatio;
		CustomPlay();
	}

	protected virtual float BeatLength() { return 1f;  }
	protected virtual void CustomPlay() { return; }

	protected virtual void SetUsingValues(float lerp) {
		return;
	}

	protected virtual void SetUsingValues(Values val) {
		transform.localScale = val.scale;
		rend.material.SetColor("_Color0", val.color);
		for (int i = 0; i < val.properties.Count; i++) {
			Property prop = val.properties[i];
			switch(val.properties[i].type) {
				case Property.Type.isFloat:
				rend.material.SetFloat(prop.name, prop.amount); break;

				case Property.Type.isVector2:
				rend.material.SetVector(prop.name, prop.vector2); break;
				case Property.Type.isVector3:
				rend.material.SetVector(prop.name, prop.vector3); break;
				default: break;
			}
		}
	}
	[System.Serializable]
	public class Values {
		//global value of this "FX over time" to override 
		[SerializeField] public bool dontMatchBase;
		
		//relative scale, useful for adjusting the "increase" of an FX shader at one point, while creating constancy for all parts that use it.
		[SerializeField] public float relativeScale;
		[SerializeField] public Color color;
		[SerializeField] public Vector3 scale;
		
		[SerializeField] public bool ResetToBase;
		[SerializeField] public bool YesImSure;

		[SerializeField] public List<Property> properties = new List<Property>();
	}

	[System.Serializable]
	public struct Property {
		public string name;
		public Type type;
		public enum Type {
			isFloat, isVector2, isVector3, isColor, addFloat,
		}

		public float amount;
		public float add;
		public Vector2 vector2;
		public Vector3 vector3;
	}
}
