/*
 * Fades a UI text out and then removes it. Two seconds after Start, the Text's alpha fades to zero
 * over two seconds, and the object is destroyed five seconds after Start, one second after the
 * fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FadeAndDestroy : MonoBehaviour {

	void Start()
	{
		StartCoroutine ("WaitTimer");
		Destroy (this.gameObject, 5f);
	}

	IEnumerator WaitTimer()
	{
		yield return new WaitForSeconds (2f);
		// Requires a Text component on this same object.
		this.gameObject.GetComponent<Text>().CrossFadeAlpha(0f, 2f, false);
	}
	
	void Update()
	{

	}

}
