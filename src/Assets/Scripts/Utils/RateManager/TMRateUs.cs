using UnityEngine;

namespace PaperPlaneTools
{
public class TMRateUs : MonoBehaviour
{
	public void ShowRateBox ()
	{
		RateBox.Instance.ForceShow ();
	}
}
}
