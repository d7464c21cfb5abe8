/*
 * Helper on intro content. It swaps its child Text to a translated string, passes the end signal
 * to the scene's Intro, clones objects into Intro.animators, and removes itself. ChangeText and
 * OnIntroEnd destroy this object at once if the lookup or call throws. A normal OnIntroEnd
 * destroys it after 2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

internal class IntroEvents : MonoBehaviour
{
    private Text introText;

    void Start()
    {
        introText = GetComponentInChildren<Text>();
    }

    public void ChangeText(string whatText)
    {
        try
        {
            introText.text = Singleton<LangManager>.Instance[whatText];
        }
        catch 
        {
            Destroy(this.gameObject);
        }
    }

    public void OnIntroEnd()
    {
        try
        {
            FindObjectOfType<Intro>().OnIntroEnd();
            Destroy(this.gameObject, 2f);
        }
        catch
        {
            Destroy(this.gameObject);
        }
    }

    public void PlayAnimation(GameObject args)
    {
        var objectToClone = Instantiate(args);
        Intro introInstance = FindObjectOfType<Intro>();
        introInstance.animators.Add(objectToClone);
    }

    public void Disable()
    {
        this.gameObject.SetActive(false);
        Destroy(this.gameObject, 1f);
    }
}
