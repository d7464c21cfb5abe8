using UnityEngine;
using UnityEngine.EventSystems;

public class Pinchzoom : MonoBehaviour 
{
	Camera camera;

	public float perspectiveZoomSpeed = 0.5f;        // The rate of change of the field of view in perspective mode.
	public float orthoZoomSpeed       = 0.5f;        // The rate of change of the orthographic size in orthographic mode.

	public float minCameraFieldOfView;
	
	public float maxCameraFieldOfView;

	// Use this for initialization
	void Start () 
	{
		camera = Camera.main;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.touchCount == 2) 
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch (0);
			Touch touchOne  = Input.GetTouch (1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos  = touchOne.position  - touchOne.deltaPosition;
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag     = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			// ... change the orthographic size based on the change in distance between the touches.
			if( camera.orthographic ) 
			{
				camera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
				
				// Make sure the orthographic size never drops below zero.
				camera.orthographicSize = Mathf.Max (camera.orthographicSize, 0.1f);
			}
			//is perspective
			else 
			{
				//get the cameras fov
				float camFov = camera.fieldOfView;
				camFov += deltaMagnitudeDiff * perspectiveZoomSpeed;
				camFov = Mathf.Clamp(camFov, 0.1f, 179.9f);
				
				if(camFov >= minCameraFieldOfView && camFov <= maxCameraFieldOfView)
				{
					camera.fieldOfView =  camFov; 
				}
			}
		}
	}
}
