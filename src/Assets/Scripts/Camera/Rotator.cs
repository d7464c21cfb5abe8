using UnityEngine;

public class Rotator : MonoBehaviour 
{
	Camera camera;

	public float rotationSpeed = 0.5f;

	// Use this for initialization
	void Start () 
	{
		camera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( Input.touchCount == 2 )
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch (0);
			Touch touchOne  = Input.GetTouch (1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos  = touchOne.position  - touchOne.deltaPosition;
			
			// Find the angle of the vector (the angle) between the touches in each frame.
			float prevTouchAngle = Mathf.Atan2( touchOnePrevPos.y - touchZeroPrevPos.y, touchOnePrevPos.x - touchZeroPrevPos.x ) * Mathf.Rad2Deg;

			// Atan2 angles lie in -180..180; the wrapped delta makes a crossing from 179 to -179 a
			// 2 degree step, not 358.
			float touchAngle = Mathf.Atan2(touchOne.position.y - touchZero.position.y, touchOne.position.x - touchZero.position.x) * Mathf.Rad2Deg;
			
			// Find the difference in the angles between each frame.
			float angleDelta = Mathf.DeltaAngle( touchAngle, prevTouchAngle );
			
			// Rolls the camera about its local Z axis, adding to last frame's roll; 0.5 turns a 10
			// degree twist into 5.
			camera.gameObject.transform.localRotation = camera.gameObject.transform.localRotation * Quaternion.Euler(0f, 0f, angleDelta * rotationSpeed);
		}
		
	}
}
