/*
 * Shows a floating chain score built from one sprite per digit. Instantiate takes an instance from
 * CFX_SpawnSystem, keeps the prefab's z, and resets tweens, digit alpha and scale. SetValue
 * fetches the digit sprites from a sprite font and takes colour and target scale from the first
 * score band whose limit exceeds the value. It then centres the digits horizontally. Animate pops
 * the number in, fades and lifts it, then deactivates the object.
 */
using UnityEngine;

public class ChainScore : MonoBehaviour {

    [SerializeField]
    SimpleSpriteFont m_font;

    [SerializeField]
    int m_value;
    [SerializeField]
    Color m_color; // current color
    [SerializeField]
    UnityEngine.SpriteRenderer[] m_numbers;
    [SerializeField]
    ScoreColor[] m_scoreColors;
    [System.Serializable]
    public class ScoreColor
    {
        public int limit;
        public Color color;
        /// <summary>
        /// Scale the score grows to in Animate when this band is chosen.
        /// </summary>
        public float targetScale = 0.8f;
    }

    [Header("Animation")]
    [SerializeField]
    float m_scaleTime = 0.3f;
    [SerializeField]
    float m_alphaTime = 1;
    [SerializeField]
    float m_moveUpSpeed = 0.4f;
    /// <summary>
    /// SetValue overwrites this from the chosen band, so Animate uses the scale of the last value
    /// set.
    /// </summary>
    float m_scaleValue = 0.8f;
    
    // Instantiation - statically create a chain score instance
    public static ChainScore Instantiate(Vector3 position)
    {
        // Only x and y come from the caller; z is taken from the prefab so the score keeps that
        // depth.
        position.z = PuzzleData.Instance.chainScore.transform.position.z;
        ChainScore chainScore = CFX_SpawnSystem.GetNextObject(PuzzleData.Instance.chainScore, true).GetComponent<ChainScore>();
        chainScore.transform.position = position;
        chainScore.Reset();
        return chainScore;
    }

    /// <summary>
    /// Resets transform back to original
    /// </summary>
    void Reset()
    {
        // An instance may still be mid-animation, so tweens on the root and on each digit are
        // cancelled before alpha and scale are restored.
        LeanTween.cancel(gameObject);
        for (int i = 0; i < m_numbers.Length; i++)
        {
            LeanTween.cancel(m_numbers[i].gameObject);
            Color c = m_numbers[i].color;
            c.a = 1;
            m_numbers[i].color = c;
        }
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Animates the chain score
    /// </summary>
    /// <param name="delay">delay of animation</param>
    /// <returns>total duration of the animation</returns>
    public float Animate(float delay)
    {
        // Starts from zero scale so the number grows in after the delay.
        transform.localScale = Vector3.zero;
        // The fade and the upward move start only after the scale-in ends, and both run for
        // m_alphaTime; the last callback deactivates the object.
        LeanTween.scale(gameObject, Vector3.one * m_scaleValue, m_scaleTime).setDelay(delay).setOnComplete(() =>
        {
            for (int i = 0; i < m_numbers.Length; i++)
            {
                // fade our the digits over time
                LeanTween.alpha(m_numbers[i].gameObject, 0, m_alphaTime);
            }

            // move this object upwards as well
            LeanTween.move(gameObject, transform.position + (transform.up * m_moveUpSpeed * m_alphaTime), m_alphaTime).setOnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        });

        // The total excludes the delay: with the defaults it is 0.3 + 1 = 1.3 s after the delay.
        return m_scaleTime + m_alphaTime;
    }

    /// <summary>
    /// sets the digit sprites of the chain score from the given value
    /// </summary>
    public void SetValue(int newVal)
    {
        m_value = newVal;
        // Digits are read from the right, so m_numbers[0] gets the last character: for 472, slot 0
        // shows 2, slot 1 shows 7 and slot 2 shows 4.
        string value = newVal.ToString();

        ScoreColor scoreColor = GetScoreColor(newVal);
        m_color = scoreColor.color;
        m_scaleValue = scoreColor.targetScale;

        float value_sprite_width = 0;

        // set the sprites of each digit
        for (int i = 0; i < m_numbers.Length; ++i)
        {
            if (i < value.Length)
            {
                m_numbers[i].sprite = m_font.GetSprite(value[value.Length- i - 1]);
                m_numbers[i].color = m_color;
                value_sprite_width += m_numbers[i].bounds.size.x;
            }

            // Slots past the digit count are deactivated, and the layout pass below skips them.
            m_numbers[i].gameObject.SetActive(i < value.Length);
        }

        // center the chain score with respect to the total sprite width
        float digit_x = value_sprite_width * 0.5f - m_numbers[0].bounds.size.x * 0.5f;
        // digit_x starts at half the total width minus half of slot 0's width and moves left by
        // each digit's width. Three digits 1 unit wide land at x = 1, 0 and -1, with the lowest
        // digit rightmost and the group centred on 0.
        for (int i = 0; i < m_numbers.Length; ++i)
        {
            if (m_numbers[i].gameObject.activeSelf)
            {
                Vector3 localPosition = m_numbers[i].transform.localPosition;
                localPosition.x = digit_x;
                m_numbers[i].transform.localPosition = localPosition;
                digit_x -= m_numbers[i].bounds.size.x;
            }
        }
    }
    
    private ScoreColor GetScoreColor(int score)
    {
        // Returns the first band whose limit is greater than score, or the last band if none is.
        // With limits 10, 50 and 100, a score of 42 gets band 1 and 250 gets band 2.
        int colorIndex = m_scoreColors.Length - 1;

        for (int i = 0; i < m_scoreColors.Length; i++)
        {
            if (score < m_scoreColors[i].limit)
            {
                colorIndex = i;
                break;
            }
        }

        return m_scoreColors[colorIndex];
    }
    
    // In editor
    
    private void OnValidate()
    {
        // Refreshes the digits in the editor when a serialized field changes, but only for objects
        // active in the hierarchy.
        if (gameObject.activeInHierarchy)
            SetValue(m_value);
    }
}
