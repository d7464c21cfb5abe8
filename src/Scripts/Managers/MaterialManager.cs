/*
 * Loads the sprite materials once in Awake and hands them out by enum key through the indexer.
 * Update drives a global shader value that blinking materials can read.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialManager : Singleton<MaterialManager>
{
	public enum Mat
	{
		DEFAULT,
		HIGHLIGHT,
		BLINKING,
		BLINKINGFAST,
		BLINKINGSLOW,
		READY,
		BURNED,
		SEPIA,
		ADDITIVE
	}
	
	public static string prefix = "Prefabs/Materials/Sprite";


	const float _blinkingRate = 5f;
	
	private Dictionary<Mat, Material> _materials = new Dictionary<Mat, Material>();
		
	/// <summary>
	/// Throws KeyNotFoundException if read before Awake has filled the dictionary.
	/// </summary>
	public Material this[Mat id]
	{
		get
		{
			return _materials[id];
		}	
	}

	public override void Awake()
	{
		_materials.Add(Mat.DEFAULT, Resources.Load<Material>(prefix + "Default"));
		_materials.Add(Mat.HIGHLIGHT, Resources.Load<Material>(prefix + "Highlight"));
		_materials.Add(Mat.BLINKING, Resources.Load<Material>(prefix + "Blinking"));
		_materials.Add(Mat.BLINKINGFAST, Resources.Load<Material>(prefix + "BlinkingFast"));
		_materials.Add(Mat.BLINKINGSLOW, Resources.Load<Material>(prefix + "BlinkingSlow"));
		// READY maps to the BlinkingAggressive asset, not to one named Ready.
		_materials.Add(Mat.READY, Resources.Load<Material>(prefix + "BlinkingAggressive"));
		_materials.Add(Mat.BURNED, Resources.Load<Material>(prefix + "Burned"));
		_materials.Add(Mat.SEPIA, Resources.Load<Material>(prefix + "Sepia"));
		_materials.Add(Mat.ADDITIVE, Resources.Load<Material>("Prefabs/Materials/Sprites-Additive"));
	}

	void Update()
	{
		// _Phase swings between -1 and 1, with one full cycle every 2π/5 ≈ 1.26 seconds of scaled
		// game time.
		Shader.SetGlobalFloat("_Phase", Mathf.Sin(Time.time * _blinkingRate));
	}
}
