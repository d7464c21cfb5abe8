using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;


[RequireComponent (typeof (Button))]
public class KeyToButton : MonoBehaviour {
	
	[SerializeField] private KeyCode[] _keysToListen;
	
	private Button _button;

	// Use this for initialization
	void Awake () {
		_button = GetComponent<Button>();
	}
	
	// Update is called once per frame
	void Update () {
		foreach(KeyCode key in _keysToListen) {
			if (Input.GetKeyDown(key)) {
				_button.OnPointerClick(new PointerEventData(EventSystem.current));
			}
		}
	}
}
