/*
 * Animates a background material's _Blend float with LeanTween and swaps its _BaseMain and
 * _BlendToMain textures. Every call cancels any running tween on this object first.
 */
using UnityEngine;

public class VisualThemeBackground : MonoBehaviour
{	
	private float m_blendValue;

	/// <summary>
	/// renderer.material hands back a per-object material instance, which OnDestroy destroys.
	/// </summary>
	private Material m_instanceMaterial;
	
	private void Awake ()
	{
		m_instanceMaterial = renderer.material;
	}

	private void OnDestroy()
	{
		Destroy(m_instanceMaterial);
	}
	
	/// <summary>
	/// Moving forward moves the old blend-to texture into the base slot, sets the new one, and
	/// tweens from 0 to 1 over a second. Moving back tweens from 1 to 0 and leaves the textures
	/// unchanged.
	/// </summary>
	public void BlendOne( Texture blendToTexture, bool movingForward )
	{
		if ( movingForward == true )
		{
			renderer.material.SetTexture( "_BaseMain", renderer.material.GetTexture( "_BlendToMain" ) );
			renderer.material.SetTexture( "_BlendToMain", blendToTexture );
			
			m_blendValue = 0.0f;
			renderer.material.SetFloat( "_Blend", m_blendValue );
			
			LeanTween.cancel( this.gameObject );
			LeanTween.value( this.gameObject, UpdateBlendValue, m_blendValue, 1.0f, 1.0f);
		}
		else
		{
			m_blendValue = 1.0f;
			renderer.material.SetFloat( "_Blend", m_blendValue );
			
			LeanTween.cancel( this.gameObject );
			LeanTween.value( this.gameObject, UpdateBlendValue, m_blendValue, 0.0f, 1.0f);
		}		
	}

	/// <summary>
	/// A null texture leaves its slot unchanged. Without a reset, the tween continues from the
	/// current _Blend value, so reversing midway does not jump; e.g. from 0.3, increasing runs to 1
	/// over half a second.
	/// </summary>
	public void Blend( Texture baseMain, Texture blendToTexture, bool increaseBlendValue, bool resetBlendValue )
	{
		LeanTween.cancel( this.gameObject );
		if ( baseMain != null )
		{
			renderer.material.SetTexture("_BaseMain", baseMain );
		}
		if ( blendToTexture != null )
		{
			renderer.material.SetTexture("_BlendToMain", blendToTexture );
		}
		m_blendValue = renderer.material.GetFloat( "_Blend" );
		if ( resetBlendValue )
		{
			if ( increaseBlendValue )
			{
				m_blendValue = 0.0f;
			}
			else
			{
				m_blendValue = 1.0f;
			}
			renderer.material.SetFloat( "_Blend", m_blendValue );
		}
		if ( increaseBlendValue )
		{
			LeanTween.value( this.gameObject, UpdateBlendValue, m_blendValue, 1.0f, 0.5f);
		}
		else
		{
			LeanTween.value( this.gameObject, UpdateBlendValue, m_blendValue, 0.0f, 0.5f);
		}
	}
	
	private void UpdateBlendValue( float value )
	{
		renderer.material.SetFloat( "_Blend", value );
	}
}
