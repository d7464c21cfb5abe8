/*
 * Hands rateUrl to the RateBox singleton on Start; ShowRateBox forces it open.
 */
using UnityEngine;

namespace PaperPlaneTools
{
public class TMRateUs : MonoBehaviour
{
	public string rateUrl;

	void Start ()
	{
		RateBox.Instance.Init (rateUrl);
	}

	public void ShowRateBox ()
	{
		RateBox.Instance.ForceShow ();
	}
}
}
