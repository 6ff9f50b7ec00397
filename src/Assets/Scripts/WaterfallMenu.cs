using UnityEngine;

public class WaterfallMenu : MonoBehaviour {
	public GameObject DPView;
	public GameObject Nav;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void menuButtonClicked(int ind) {
		// The index is set before refreshOnOpen runs, so the refresh uses the chosen item.
		DPView.GetComponent<WaterfallDP>().DPIndex = ind;
		Nav.GetComponent<Nav>().ViewChanged(this.gameObject, DPView);
		DPView.GetComponent<WaterfallDP>().refreshOnOpen();
	}

	void OnDisable(){
		
	}

	void OnEnable(){
		
	}
}
