using UnityEngine;

/* The flare that plays with a pooled smoke ring (SmokeRingPooling.SmokeRing.PlayFlare).
   The timeline runs through the values list: each entry but the last takes a share of it by its
   relativeScale (see AggregateScale), and the shader is set to the blend of that entry and the next.
   With useBeatRatio the length follows the same beat as the smoke rings' (SmokeRingShaderInstance.Play). */
public class FXFlareControl : FXShaderControl {

	protected override float BeatLength() {
		if (Audio.FMODEventController.hasValidEvent)
			return Audio.FMODEventController.secondsPerDownbeat;
		return Minigames.MinigameTeleportMaster.BeatLength >= 0f ? Minigames.MinigameTeleportMaster.BeatLength : SmokeRingPooling.Instance.internalBeatLength;
	}

	protected override void SetUsingValues(float lerp) {
		if (values.Count < 2) {
			SetUsingValues(values.Count > 0 ? values[0] : disabled);
			return;
		}

		float position = lerp * AggregateScale();
		int i = 0;
		while (i < maxRange - 1 && position > values[i].relativeScale) {
			position -= values[i].relativeScale;
			i++;
		}
		float t = values[i].relativeScale > 0 ? Mathf.Clamp01(position / values[i].relativeScale) : 1f;
		SetUsingValues(Blend(values[i], values[i + 1], t));
	}

	protected Values Blend(Values a, Values b, float t) {
		Values blend = new Values();
		blend.color = Color.Lerp(a.color, b.color, t);
		blend.scale = Vector3.Lerp(a.scale, b.scale, t);
		for (int i = 0; i < a.properties.Count; i++) {
			Property prop = a.properties[i];
			if (i < b.properties.Count) {
				prop.amount = Mathf.Lerp(prop.amount, b.properties[i].amount, t);
				prop.vector2 = Vector2.Lerp(prop.vector2, b.properties[i].vector2, t);
				prop.vector3 = Vector3.Lerp(prop.vector3, b.properties[i].vector3, t);
			}
			blend.properties.Add(prop);
		}
		return blend;
	}
}
