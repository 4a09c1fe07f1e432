/*
 * At start, converts the water material's normalized _LightDir from main-camera local to world
 * space as _ViewLightDir.
 */
using UnityEngine;

public class Water : MonoBehaviour {

	void Start () {
		SetViewDir();
	}
	
	void SetViewDir () {
		Material water = renderer.sharedMaterial;
		Vector3 viewLightDir = Camera.main.transform.TransformDirection(water.GetVector("_LightDir").normalized);
		water.SetVector("_ViewLightDir", viewLightDir);	
	}
}
