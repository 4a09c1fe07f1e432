/*
 * Shows the current level background on this SpriteRenderer and unloads that texture when the
 * object is destroyed.
 */
using UnityEngine;

public class StaticLevelBackground : MonoBehaviour
{
	private void Start() 
	{
		Texture2D currentTexture = PuzzleData.Instance.GetCurrentBackgroundTexture(false);

		// Pivot (0.5, 0) anchors the sprite at its bottom centre.
		Sprite backSprite = Sprite.Create(currentTexture, new Rect(0.0f, 0.0f, currentTexture.width, currentTexture.height), new Vector2(0.5f, 0.0f), 204.8f);
		backSprite.name = currentTexture.name;

		GetComponent<SpriteRenderer>().sprite = backSprite;
	}

	private void OnDestroy()
	{
		Resources.UnloadAsset(GetComponent<SpriteRenderer>().sprite.texture);
	}
}
