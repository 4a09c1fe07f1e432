using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/** Hummingbird behavior [ENVIRONMENT-BIRD_BEHAVIOR]
 * Only one hummingbird, move randomly between flowers, idles and throws into the air
 */
public class Hummingbird : MonoBehaviour
{
	[SerializeField] private GameObject m_bird;
	[SerializeField] protected Animator m_birdTailFeathers;

	[SerializeField] private List<Transform> m_flowers = new List<Transform>();
	private int m_currentFlower;
	
	[SerializeField] private float m_flyingTimeMin = 0.5f;
	[SerializeField] private float m_flyingTimeMax = 1f;
	
	[SerializeField] private float m_idleTimeMin = 2f;
	[SerializeField] private float m_idleTimeMax = 5f;

	private float m_flyOffsetThreshold = 0.1f;

	private Vector3 m_targetLocalEulerAngles;
	private Vector3 m_rotationStartLocalEulerAngles;

	private float m_flyTime = 1f;

	void Start()
	{
		// Clears any queued Play so the tail animation starts from rest.
		m_birdTailFeathers.ResetTrigger("Play");
		m_targetLocalEulerAngles = m_bird.transform.localEulerAngles;
		
		// Get Set Go!
		m_currentFlower = Random.Range(0, m_flowers.Count);
		// Starts the idle and fly loop; each flight's completion starts the next idle. m_flowers
		// must not be empty, or indexing it in BirdIdle throws.
		StartCoroutine(BirdIdle(m_currentFlower, Random.Range(m_idleTimeMin, m_idleTimeMax)));
	}

	/** Initialize bird movement from one flower to another with given params.
	 */
	private void MoveToNext(Vector3 flowerPosition, float flyingTime, bool useFlyPath)
	{
		// now rotate the bird to a random angle during flight...
		m_rotationStartLocalEulerAngles = m_targetLocalEulerAngles;
		
		// These signs flip the tilt so the bird leans toward the flower on each axis.
		int flyingTowardFlowerX = (flowerPosition.x <= m_bird.transform.position.x) ? 1 : -1;
		int flyingTowardFlowerY = (flowerPosition.y <= m_bird.transform.position.y) ? 1 : -1;
		
		// Tilt is y in -40..-10 degrees and z in -40..-20, added to the resting angles, not to the
		// current ones.
		float localEulerAnglesY = Random.Range(-40f, -10f); 
		float localEulerAnglesZ = Random.Range(-40f, -20f);
		
		m_rotationStartLocalEulerAngles.y += flyingTowardFlowerX * localEulerAnglesY;
		m_rotationStartLocalEulerAngles.z += flyingTowardFlowerY * localEulerAnglesZ;

		// Tilts over the first half of the flight, then RotateBirdBackToNormal turns it back to
		// rest over m_flyTime.
		LeanTween.rotateLocal(m_bird, m_rotationStartLocalEulerAngles, flyingTime * 0.5f).setEase(LeanTweenType.easeOutQuart).setOnComplete(RotateBirdBackToNormal);

		// move the hummingbird offscreen first if they pick a different flower( just gives it a more natural arc as it comes back in)
		Vector3 firstOffScreenPos = (flowerPosition.x <= m_bird.transform.position.x) ? 
			Vector3.left :
			Vector3.right * Mathf.Abs(m_bird.transform.position.x) * Random.Range(-m_flyOffsetThreshold, m_flyOffsetThreshold);
		
		Vector3 firstOffScreenPos2 = (flowerPosition.x <= m_bird.transform.position.x) ? 
			Vector3.left :
			Vector3.right * Mathf.Abs(flowerPosition.y) * Random.Range(-m_flyOffsetThreshold, m_flyOffsetThreshold);
		
		// first position/offscreen
		Vector3 posOne = m_bird.transform.position + firstOffScreenPos2;
		
		// end/second position/offscreen
		Vector3 posTwo = m_bird.transform.position + firstOffScreenPos;
		
		// middle position
		Vector3 posThree = m_bird.transform.position;

		// The path starts at the bird and ends at the flower; the two middle points shape the arc.
		Vector3[] thePositions = new Vector3[] {
			posThree, 
			posOne,
			posTwo,
			flowerPosition
		};

		// The curved path is used only when the flower changes.
		if(useFlyPath)
		{
			LeanTween.move(m_bird, thePositions, flyingTime).setEase(LeanTweenType.easeInOutQuad).setOnComplete(()=> {
				m_birdTailFeathers.SetTrigger("Stop");
				// Stopping the tail and re-entering idle here keeps the loop going: idle, fly,
				// idle.
				StartCoroutine(BirdIdle(m_currentFlower, Random.Range(m_idleTimeMin, m_idleTimeMax)));});
		}
		else
		{
			// When the flower is unchanged this tween ends where it starts, so the bird hovers in
			// place for flyingTime.
			LeanTween.move(m_bird, flowerPosition, flyingTime).setEase(LeanTweenType.easeInOutQuad).setOnComplete(()=> {
				m_birdTailFeathers.SetTrigger("Stop");
				StartCoroutine(BirdIdle(m_currentFlower, Random.Range(m_idleTimeMin, m_idleTimeMax)));});
		}
	}

	/** Idle for a random time and move.
	 */
	private IEnumerator BirdIdle(int flowerIndex, float idleTime)
	{
		yield return new WaitForSeconds(idleTime);
		
		// IDLE over! now select a random flower and move to it...
		int previousFlower = m_currentFlower;
		m_currentFlower = Random.Range(0, m_flowers.Count);

		bool useFlyPath = (previousFlower == m_currentFlower) ? false : true;

		m_birdTailFeathers.SetTrigger("Play");
		
		// select a random time to fly to the destination
		m_flyTime = Random.Range(m_flyingTimeMin, m_flyingTimeMax);
		
		// move them to the next position!
		MoveToNext(m_flowers[m_currentFlower].position, m_flyTime, useFlyPath);
	}

	public void RotateBirdBackToNormal()
	{
		LeanTween.rotateLocal(m_bird, m_targetLocalEulerAngles, m_flyTime).setEase(LeanTweenType.linear);
	}
}
