/*
 * Routes the camera's rendered image through a shader material every frame, in the editor too,
 * passing fill, zoom and screen size to the shader as float values.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]

public class CameraShaker : MonoBehaviour {    
	[SerializeField, Range(0, 100)]	public float fill = 0;
	[SerializeField, Range(0, 1000)] public int zoom = 100;
	public Shader fxShader;
	public Material material;
	
	private void OnRenderImage(RenderTexture source, RenderTexture destination) {	
		// Built from fxShader only when no material is assigned.
		if (material == null) {
			material = new Material(fxShader);
		}
		
		material.SetFloat("_Value", fill);
		material.SetFloat("_xRes", Screen.width);
		material.SetFloat("_yRes", Screen.height);
		material.SetFloat("_Zoom", zoom);
		
		Graphics.Blit (source, destination, material);	
	}
}
