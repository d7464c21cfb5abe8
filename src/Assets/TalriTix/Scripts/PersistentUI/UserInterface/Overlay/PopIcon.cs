/*
 * Animator-driven icon: it plays "product_Out" at Start and whenever Image is assigned, and
 * "product_popIn" on PopIn. PopTime reports the "product_Out" clip length through
 * Utils.GetAnimationClipDuration.
 */
#region Usings

using UnityEngine;
using UnityEngine.UI;

#endregion

[RequireComponent(typeof(Animator))]
public class PopIcon : MonoBehaviour
{
	#region Inspector variables

	public Animator _animtionController;
	
	[SerializeField]
	private Image _image;
	
	#endregion

	#region Properties

	public Image Image
	{
		get { return _image; }
		set
		{
			_animtionController.Play("product_Out");

			_image = value;
		}
	}

	public float PopTime
	{
		get { return Utils.GetAnimationClipDuration(_animtionController, "product_Out"); }
	}

	#endregion

	#region Builtin methods

	void Start()
	{
        _animtionController.Play("product_Out");
	}

	#endregion

	#region Methods

	public void PopIn()
	{
		_animtionController.Play("product_popIn");
	}

	#endregion
}
