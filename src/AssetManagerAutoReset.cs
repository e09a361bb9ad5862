/*
 * Hands a particle effect back to AssetsManager once it has played. Awake caches the object's
 * ParticleSystem. Each enable plays it and starts a coroutine that waits one system duration, then
 * calls the reset method matching id. Disabling first stops that coroutine, so no reset follows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetManagerAutoReset : MonoBehaviour
{
	public int id;
	ParticleSystem mainPrt;
	Coroutine coroutine;

	void Awake()
	{
		mainPrt = GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		coroutine = StartCoroutine(RunCo());
		mainPrt.Play();
	}

	private void OnDisable()
	{
		if (coroutine != null)
		{
			StopCoroutine(coroutine);
		}
	}

	IEnumerator RunCo()
	{
		yield return new WaitForSeconds(mainPrt.duration);
		// An id outside 1 to 7 matches no branch and calls nothing.
		if (id == 1) AssetsManager.instance.ResetExplosion1(this.gameObject);
		else if (id == 2) AssetsManager.instance.ResetExplosion2(this.gameObject);
		else if (id == 3) AssetsManager.instance.ResetExplosion3(this.gameObject);
		else if (id == 4) AssetsManager.instance.ResetExplosion4(this.gameObject);
		else if (id == 5) AssetsManager.instance.ResetExplosion5(this.gameObject);
		else if (id == 6) AssetsManager.instance.ResetExplosion6(this.gameObject);
		else if (id == 7) AssetsManager.instance.ResetExplosion7(this.gameObject);
	}
}
