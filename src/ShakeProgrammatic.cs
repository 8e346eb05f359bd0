/*
 * Shakes its GameObject's transform in a short burst. DoShake, or setting startshake, saves the
 * current pose and loads the intensity. Each Update then jitters position and rotation around that
 * pose while lowering the intensity by the decay, and once the intensity is zero or below the
 * saved pose is restored once. justZ limits the jitter to the rotation's z component, and staticZ
 * pins position z.
 */
using UnityEngine;

/// <summary>
/// Attach this script to a GameObject to make it shake.
/// </summary>
public class ShakeProgrammatic : MonoBehaviour
{
	public float ShakeIntensity = 0.3f;
	public float ShakeDecay = 0.02f;
	public bool useRotation = true;
	
	private Vector3 OriginalPos;
	private Quaternion OriginalRot;
	private bool Shaking;
	private float CurrShakeIntensity;
	private float CurrShakeDecay;

	public bool staticZ;
	public bool justZ;
	public bool startshake;
	
	void Start()
	{
		Shaking = false;
		OriginalPos = transform.position;
		CurrShakeIntensity = 0f;
		CurrShakeDecay = 0f;
	}
	
	
	void Update()
	{
		if (startshake) {
			DoShake();
			// The flag is cleared at once, so setting it triggers exactly one shake.
			startshake = false;
		}

		if(CurrShakeIntensity > 0)
		{
			if(justZ) {
				transform.rotation = new Quaternion(OriginalRot.x, 
				                                    OriginalRot.y, 
				                                    OriginalRot.z + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f, 
				                                    OriginalRot.w);
			}
			else {
				transform.position = OriginalPos + Random.insideUnitSphere * CurrShakeIntensity;
				
				if(useRotation)
				{
					transform.rotation = new Quaternion(OriginalRot.x + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f, 
					                                    OriginalRot.y + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f, 
					                                    OriginalRot.z + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f, 
					                                    OriginalRot.w + Random.Range(-CurrShakeIntensity, CurrShakeIntensity) * .2f);
				}
			}

			// Decay is per frame, not per second. With 0.3 intensity and 0.02 decay the shake
			// lasts about 15 frames, so its length depends on frame rate.
			CurrShakeIntensity -= CurrShakeDecay;
		}
		else if(Shaking)
		{
			Shaking = false;
			transform.position = OriginalPos;
			transform.rotation = OriginalRot;
		}

		// Applied every frame, even when not shaking, pinning z to the last saved position (the
		// placed one before any shake).
		if (staticZ) 
			transform.position = new Vector3(transform.position.x, transform.position.y, OriginalPos.z);
	}
	
	public void DoShake()
	{
		OriginalPos = transform.position;
		OriginalRot = transform.rotation;
		
		CurrShakeIntensity = ShakeIntensity;
		CurrShakeDecay = ShakeDecay;
		Shaking = true;
	}
}
