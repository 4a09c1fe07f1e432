/*
 * On start, writes the position of the object tagged "DiamondShineLight" into the shine material's
 * "_DiamondShineLight" vector. It then swaps the shine child's mesh for the one PuzzleData lists
 * at the sibling SimpleItem's colour index.
 */
using UnityEngine;

public class ShineObject : MonoBehaviour
{
	[SerializeField] private GameObject m_shineObject;
	/// <summary>
	/// Because this field is static, only the first instance to start writes the light position,
	/// and it does so once for the whole run.
	/// </summary>
	static bool sm_initialized = false;
    void Start()
	{
		if (!sm_initialized)
		{
			Vector3 pos = GameObject.FindGameObjectWithTag("DiamondShineLight").transform.position;
			// Writing to sharedMaterial means every renderer using that material sees the value.
			m_shineObject.renderer.sharedMaterial.SetVector("_DiamondShineLight", pos);
			sm_initialized = true;
		}
		
		SimpleItem simpleItem = GetComponent<SimpleItem>();
        SetShineObject(simpleItem.ColorIndex, simpleItem.SymbolIndex);
	}
	
	public Transform GetShineObjectTransform()
    {
        if (m_shineObject != null)
            return m_shineObject.transform;
		
        return null;
    }
	
	void SetShineObject(int colorIndex, int symbolIndex)
    {
       // A colour index outside the list leaves the existing mesh in place.
       if (PuzzleData.Instance.m_shineObjects.Count > colorIndex && colorIndex >= 0)
        {
            Mesh shineObjectMesh = PuzzleData.Instance.m_shineObjects[colorIndex];
            m_shineObject.GetComponent<MeshFilter>().mesh = shineObjectMesh;
		}
    }
}
