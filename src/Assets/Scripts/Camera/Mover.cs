using UnityEngine;
using UnityEngine.EventSystems;


public class Mover : MonoBehaviour 
{
	public float moveSpeed = 0.5f;

	public Vector2 maxMoveRadius;

	Camera camera;

	Vector3 baseCameraPosition;

	// Use this for initialization
	void Start () 
	{
		camera = Camera.main;

		//store base camera  position
		baseCameraPosition = camera.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( Input.touchCount == 1 )
		{
			if(Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				//condition to check touch is not collide if event system
				foreach (Touch item in Input.touches) 
				{
					if(EventSystem.current.IsPointerOverGameObject( item.fingerId ))
					{
						return;
					}
				}

				// Get movement of the finger since last frame
				Vector2 touchDeltaPosition = Input.GetTouch (0).deltaPosition;
				
				// Move object across XY plane
				transform.Translate (-touchDeltaPosition.x * moveSpeed, -touchDeltaPosition.y * moveSpeed, 0);
			}
		}
		//condition for right move
		if( transform.position.x > maxMoveRadius.x + baseCameraPosition.x)
		{
			transform.position = new Vector3(baseCameraPosition.x +  maxMoveRadius.x, transform.position.y, transform.position.z);
		}
		//condition for left move
		if( transform.position.x < baseCameraPosition.x - maxMoveRadius.x)
		{
			transform.position = new Vector3(baseCameraPosition.x -  maxMoveRadius.x, transform.position.y, transform.position.z);
		}
		//condition for up move
		if( transform.position.y > baseCameraPosition.y + maxMoveRadius.y)
		{
			transform.position = new Vector3(transform.position.x, baseCameraPosition.y + maxMoveRadius.y, transform.position.z);
		}
		//condition for down move
		if( transform.position.y < baseCameraPosition.y - maxMoveRadius.y)
		{
			transform.position = new Vector3(transform.position.x, baseCameraPosition.y - maxMoveRadius.y, transform.position.z);
		}
	}
}
