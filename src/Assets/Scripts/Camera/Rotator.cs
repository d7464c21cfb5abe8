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
			float prevTouchAngle = Vector2.Angle( touchZeroPrevPos, touchOnePrevPos );

			float touchAngle = Vector2.Angle(touchZero.position, touchOne.position);
			
			// Find the difference in the angles between each frame.
			float angleDelta = prevTouchAngle - touchAngle;
			
			camera.gameObject.transform.localRotation = camera.gameObject.transform.localRotation * Quaternion.Euler(0f, 0f, angleDelta * rotationSpeed);
		}
		
	}
}
