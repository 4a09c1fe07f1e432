/*
 * Shows a marker above a grid column. Show(columnX) places it at the centre of the column's top
 * row, fades it in and lets it bounce up one unit. FadeOut fades it away, and then Hide cancels
 * its tweens and puts it back at its start position, invisible. startPosSet keeps repeated Show
 * calls for the same column from restarting the effect until a reset clears it.
 */
using UnityEngine;

public class ColumnFull : MonoBehaviour {

    float alpha = 0;
    private SpriteRenderer sr;

    private Vector3 startPos;
    /// <summary>
    /// True while the marker sits at its current column; Reset clears it, so the next Show
    /// repositions even for the same column.
    /// </summary>
    private bool startPosSet = false;
    private bool moved = false;
    private bool fadeOut = false;
    private Vector3 moveToPos;

    // Use this for initialization
	void Start () {
        fadeOut = false;
        moved = false;
        startPosSet = false;
        startPos = this.gameObject.transform.position;
        // Makes the sprite fully transparent before any Show.
        Reset();
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    private void Reset()
    {
        moved = false;
        fadeOut = false;
        startPosSet = false;
        this.gameObject.transform.position = startPos;
        alpha = 0;

        SpriteRenderer spriteRendererRef = GetComponent<SpriteRenderer>();

        if (spriteRendererRef)
        {
            spriteRendererRef.color = new Color(spriteRendererRef.color.r, spriteRendererRef.color.g, spriteRendererRef.color.b, alpha);
        }
    }

    private void Show()
    {
        FadeIn();
        Move();
    }

    public void Show(float columnX)
    {
        // A different column forces repositioning.
        if(startPos.x != columnX)
        {
            startPosSet = false;
        }
        if (!startPosSet)
        {
            // set the sprite position
            LevelGrid grid = LevelManager.Instance.Grid;
            // y is the centre of the top row: with Height 8 and CellSize 1 it is 8 - 0.5 = 7.5.
            Vector3 targetPosition = new Vector3(columnX, (grid.Height * grid.CellSize) - (grid.CellSize * 0.5f), transform.position.z);
            SetPosition(targetPosition);
        }
    }

    private void FadeIn()
    {
        // fade in
        LeanTween.alpha(this.gameObject, 1, 0.4f);
    }

    private void Move()
    {
        if (!moved)
        {
            moved = true;
            // Eases elastically over 2 s to one unit above the start; moved keeps a second call
            // from restarting it.
            LeanTween.move(this.gameObject, moveToPos, 2).setEase(LeanTweenType.easeOutElastic);
        }
    }

    public void FadeOut()
    {
        // Only the first call fades; Hide runs on completion, and the Reset inside it clears the
        // flag again.
        if (!fadeOut)
        {
            fadeOut = true;
            LeanTween.alpha(this.gameObject, 0, 0.2f).setOnComplete(Hide);
        }
    }

    private void CancelAllEffects()
    {
        LeanTween.cancel(gameObject);
        Reset();
    }

    public void Hide()
    {
        CancelAllEffects();
    }

    private void SetPosition(Vector3 pos)
    {
        if (!startPosSet)
        {
            // Cancelling first stops an earlier fade or move; the Reset inside it briefly returns
            // the marker to the old start position before the new one is set.
            CancelAllEffects();
            startPos = pos;
            this.gameObject.transform.position = startPos;
            moveToPos = pos;
            moveToPos.y = moveToPos.y + 1;
            startPosSet = true;
            Show();
        }
    }
}
