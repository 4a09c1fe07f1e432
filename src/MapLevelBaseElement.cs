/*
 * Gives each instance its own material copy in Awake, so SetBaseTexture changes _MainTex on this
 * object alone.
 */
using UnityEngine;

public class MapLevelBaseElement : MonoBehaviour
{
	void Awake()
	{
		Material newMaterial = Instantiate(renderer.material) as Material;
		renderer.material = newMaterial;
	}

	public void SetBaseTexture(Texture baseTexture)
	{
		renderer.material.SetTexture("_MainTex", baseTexture);
	}
}
