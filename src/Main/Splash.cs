/*
 * Plays splash images loaded from streaming assets one after another. Each image fades in, holds,
 * fades out, and OnSplashEnd fires once all have shown. Awake sets PATH before Start builds the
 * list. ShowSplash, WaitSplash and HideSplash chain through iTween completion messages and a
 * delayed call, and AnimationUpdate applies each tween value as the image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public delegate void SplashEvent();
public class Splash : BaseMenu
{
    public static event SplashEvent OnSplashEnd;
    public static Splash Instance;
    public static string PATH = string.Empty;

    private Image _image;
    private int _num = 0;
    private string[] _splashes;
    float time = 2.0f;

    void Start()
    {
        // With one splash there is a single cycle: 2 s fade-in, 2 s hold and 2 s fade-out, so
        // OnSplashEnd fires after about 6 s.
        _splashes = new string[]{ "Splash_0" };
        _image = GetComponent<Image>();
        ShowSplash();
    }

    public override void Awake()
    {
        PATH = Application.streamingAssetsPath + "/Sprites/Splashes/";
        base.Awake();
        Init();
    }

    void LoadSplash(string filename)
    {
        StartCoroutine(_LoadSplash(filename));
    }
    IEnumerator _LoadSplash(string filename)
    {
        // Loading is asynchronous while the fade-in starts at once, so the sprite is swapped
        // whenever the download finishes.
        WWW www = new WWW(PATH + filename + ".png");
        yield return www;
        Texture2D tex = www.texture;
        // With no texture the sprite is left unchanged, but the fade cycle still runs.
        if (tex == null) yield break;
        int width = tex.width;
        int height = tex.height;
        Rect spriteRect = new Rect(0, 0, width, height);
        Sprite spriteIMG = Sprite.Create(tex, spriteRect, Vector2.zero);
        spriteIMG.name = filename;
        _image.sprite = spriteIMG;
    }

    void ShowSplash()
    {
        // After the last splash fades out, ShowSplash runs again with _num equal to the length,
        // which ends the sequence.
        if (_splashes == null || _num == _splashes.Length)
        {
            if (OnSplashEnd != null) 
                OnSplashEnd();
        }
        else
        {
            LoadSplash(_splashes[_num]);
            _num++;
            iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "time", time, "easeType", iTween.EaseType.easeInOutCubic, "onUpdate", "AnimationUpdate", "onComplete", "WaitSplash", "ignoretimescale", true));
        }
    }

	/// <summary>
	/// The name must match the "onComplete" string in ShowSplash.
	/// </summary>
	void WaitSplash()
	{
	    Utils.DelayedCall(this, time, () => HideSplash(), true);
	}
	
	void HideSplash()
	{
		iTween.ValueTo(this.gameObject, iTween.Hash("from", 1f, "to", 0f, "time", time, "easeType", iTween.EaseType.easeInOutCubic, "onUpdate", "AnimationUpdate", "onComplete", "ShowSplash", "ignoretimescale", true));
	}
	
	void AnimationUpdate(float alphaVal)
    {
        _image.color = new Color(1, 1, 1, alphaVal);
    }

    /// <summary>
    /// Overridden as empty so the exit button does nothing while the splash is up.
    /// </summary>
    public override void OnExitButton()
    {
        //        no return
    }
}
