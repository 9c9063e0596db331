/*
 * Each frame, picks up to four active point lights on the Default layer, nearest to this camera
 * first, and publishes them as global shader vectors. Positions are split per axis across posX,
 * posY and posZ, one light per component, alongside per-light attenuation and color scaled by
 * intensity. Slots without a light stay zero and black. The chosen lights are kept in _lights so
 * OnDrawGizmos can draw a line to each.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Camera)), ExecuteInEditMode]
public class PointLights4 : MonoBehaviour {
	Light[] _lights = new Light[4];
	void Update() {
		var lights = Light.GetLights(LightType.Point, LayerMask.NameToLayer("Default"));
		var nearestLights = lights.Where(l => l.isActiveAndEnabled)
			.OrderBy(l => Vector3.Distance(l.transform.position, transform.position));
		int i = 0;
		Vector4
			posX = new Vector4(),
			posY = new Vector4(),
			posZ = new Vector4(),
			attenuation = new Vector4(),
			color0 = Color.black,
			color1 = Color.black,
			color2 = Color.black,
			color3 = Color.black;
		foreach (Light l in nearestLights) {
			switch (i) {
				case 0:
					color0 = l.color * l.intensity;
					posX.x = l.transform.position.x;
					posY.x = l.transform.position.y;
					posZ.x = l.transform.position.z;
					attenuation.x = GetAttenuation(l);
					break;
				case 1:
					color1 = l.color * l.intensity;
					posX.y = l.transform.position.x;
					posY.y = l.transform.position.y;
					posZ.y = l.transform.position.z;
					attenuation.y = GetAttenuation(l);
					break;
				case 2:
					color2 = l.color * l.intensity;
					posX.z = l.transform.position.x;
					posY.z = l.transform.position.y;
					posZ.z = l.transform.position.z;
					attenuation.z = GetAttenuation(l);
					break;
				case 3:
					color3 = l.color * l.intensity;
					posX.w = l.transform.position.x;
					posY.w = l.transform.position.y;
					posZ.w = l.transform.position.z;
					attenuation.w = GetAttenuation(l);
					break;
			}
			_lights[i] = l;
			i++;
			// Stops after four lights, the number of components in each packed vector.
			if (i > 3) {
				break;
			}
		}
		Shader.SetGlobalVector("_lightPosX", posX);
		Shader.SetGlobalVector("_lightPosY", posY);
		Shader.SetGlobalVector("_lightPosZ", posZ);
		Shader.SetGlobalVector("_lightAtten", attenuation);
		Shader.SetGlobalVector("_lightColor0", color0);
		Shader.SetGlobalVector("_lightColor1", color1);
		Shader.SetGlobalVector("_lightColor2", color2);
		Shader.SetGlobalVector("_lightColor3", color3);
	}

	void OnDrawGizmos() {
		foreach (var light in _lights) {
			if (light != null) {
				Gizmos.color = light.color;
				Gizmos.DrawLine(transform.position, light.transform.position);
			}
		}
	}


	private float GetAttenuation(Light l) {
		// Scales the inverse square of the range by 25, so a light with range 5 gives 1 and range
		// 10 gives 0.25.
		float atten = 25f / (l.range * l.range);
		return atten;
	}
}
