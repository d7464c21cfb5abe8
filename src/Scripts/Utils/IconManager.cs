/*
 * Loads PNG icons from the streaming-assets Sprites/Objects folder at runtime, caches them, and
 * assigns them to UI Images or SpriteRenderers. Each texture yields two sprites with different
 * pivots, one per target kind, and both caches get the pair. A cache miss registers the target and
 * any callbacks under the filename and starts a download coroutine. When the download finishes,
 * that coroutine hands the sprite to every waiting object that still exists and then runs the
 * queued callbacks. PreloadSprite fills the caches ahead of time without assigning anything.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class IconManager : BaseManager<IconManager>
{
	/// <summary>
	/// Keys are the filename passed to the loader, so Image requests are stored under their
	/// language-rewritten name.
	/// </summary>
	private Dictionary<string, Sprite> spritesSR = new Dictionary<string, Sprite>();
	private Dictionary<string, Sprite> spritesIMG = new Dictionary<string, Sprite>();
	/// <summary>
	/// Targets waiting on an in-flight load, keyed by filename; the entry is removed once that load
	/// assigns sprites.
	/// </summary>
	private Dictionary<string, List<GameObject>> waitingObjectLists = new Dictionary<string, List<GameObject>>();
	private Dictionary<string, List<System.Action>> waitingActions = new Dictionary<string, List<System.Action>>();
	/// <summary>
	/// Replaced by 75 in Awake, so a 150-pixel-wide icon spans 2 world units.
	/// </summary>
	private float pixelsPerUnit = 100f;
	public static string PATH = string.Empty;
	
	public override void Awake()
	{
		// PATH and pixelsPerUnit are set before base.Awake and Init, so anything those trigger
		// already sees the final values.
		pixelsPerUnit = 75f;
		PATH = Application.streamingAssetsPath + "/Sprites/Objects/";
		base.Awake();
		Init();
	}

	private IEnumerator _LoadIcon(string filename)
	{
		WWW www = new WWW(IconManager.PATH + filename + ".png");
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("ICON MANAGER ERROR: '" + www.error + "'");
			Debug.LogError("ICON MANAGER ERROR: Couldn't load '" + filename + "' at path '" + www.url + "'");
		}
		Texture2D tex = www.texture;
		if (tex == null)
		{
			yield return false;
		}

		int width = tex.width;
		int height = tex.height;
		Rect spriteRect = new Rect(0, 0, width, height);
		// Centered pivot for world-space SpriteRenderers.
		Sprite spriteSR = Sprite.Create(tex, spriteRect, new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect);
		// Bottom-left pivot for UI Images.
		Sprite spriteIMG = Sprite.Create(tex, spriteRect, Vector2.zero, pixelsPerUnit, 0, SpriteMeshType.FullRect);
		spriteSR.name = filename;
		spriteIMG.name = filename;

		// The indexer overwrites, so a repeated load of the same name replaces the cached sprites.
		spritesSR[filename] = spriteSR;
		spritesIMG[filename] = spriteIMG;
		
		List<GameObject> objectList = null;
		if (waitingObjectLists.TryGetValue(filename, out objectList))
		{
			foreach (var go in objectList)
			{
				// Unity's bool conversion skips targets destroyed while the download was pending.
				if (go)
				{
					SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
					if (renderer != null)
					{
                        // The wrap mode is set on the shared texture behind both sprites.
                        spriteSR.texture.wrapMode = TextureWrapMode.Clamp;
						renderer.sprite = spriteSR;
					}
					
					Image image = go.GetComponent<Image>();
					if (image != null)
					{
                        spriteIMG.texture.wrapMode = TextureWrapMode.Clamp;
						image.sprite = spriteIMG;
					}
				}
			}
			waitingObjectLists.Remove(filename);
			List<System.Action> actions;
			// Queued callbacks are only reached inside this branch, after the waiting objects have
			// been handled.
			if (waitingActions.TryGetValue(filename, out actions))
			{
			    foreach (var action in actions)
			    {
			        // Each callback is isolated, so one exception is logged and the rest still
			        // run.
			        try
			        {
			            action();
			        }
			        catch (Exception e)
			        {
			            Debug.LogError(e);
			        }
			    }
                actions.Clear();
                waitingActions.Remove(filename);
			}
		}
	}

	/// <summary>
	/// The target is appended to the shared list for this filename, and a new coroutine is started
	/// on every call.
	/// </summary>
	private void _DelayedLoad(GameObject target, string filename)
	{
		List<GameObject> objectList;

		if (!waitingObjectLists.TryGetValue(filename, out objectList))
		{
			objectList = new List<GameObject>();
			waitingObjectLists[filename] = objectList;
		}
		objectList.Add(target);
		StartCoroutine(_LoadIcon(filename));
	}

	public void LoadSprite(Image img, string filename, params System.Action[] actions)
	{
		// If CurrentLanguage is "fr", "ui/i18n/title" becomes "ui/i18n/fr/title".
		filename = filename.Replace("i18n", "i18n/" + Singleton<LangManager>.Instance.CurrentLanguage);
		Sprite sprite;
		// On a cache hit the sprite is set and the callbacks run synchronously before this method
		// returns.
		if (spritesIMG.TryGetValue(filename, out sprite))
		{
			img.sprite = sprite;
		    if (actions != null)
		    {
		        foreach (var action in actions)
		        {
		            try
		            {
		                action();
		            }
		            catch (Exception e)
		            {
		                Debug.LogError(e);
		            }
		        }
		    }
		}
		else
		{
			_DelayedLoad(img.gameObject, filename);
		    // On a miss, the callbacks are held until _LoadIcon finishes this filename.
		    if (actions != null && actions.Length > 0)
		    {
		        List<System.Action> actionList;
		        if (!waitingActions.TryGetValue(filename, out actionList))
		        {
		            actionList = new List<System.Action>();
		            waitingActions.Add(filename, actionList);
		        }
		        actionList.AddRange(actions);
		    }
		}
	}

	public void LoadSprite(SpriteRenderer sr, string filename, params System.Action[] actions)
	{
		Sprite sprite;
		// This overload keeps the filename unchanged, with no language rewrite.
		if (spritesSR.TryGetValue(filename, out sprite))
		{
			sr.sprite = sprite;
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
		}
		else
		{
			_DelayedLoad(sr.gameObject, filename);
            if (actions != null && actions.Length > 0)
            {
                List<System.Action> actionList;
                if (!waitingActions.TryGetValue(filename, out actionList))
                {
                    actionList = new List<System.Action>();
                    waitingActions.Add(filename, actionList);
                }
                actionList.AddRange(actions);
            }
		}
	}
	
	public void PreloadSprite(string filename)
	{
	    // A name found in either cache counts as loaded, since every load fills both caches.
	    if (spritesIMG.ContainsKey(filename) || spritesSR.ContainsKey(filename))
	    {
	        return;
	    }
		StartCoroutine(_PreloadSprite(filename));
	}
	
	/// <summary>
	/// Builds and caches the same sprite pair as _LoadIcon but touches neither waiting list.
	/// </summary>
	private IEnumerator _PreloadSprite(string filename)
	{
		WWW www = new WWW(IconManager.PATH + filename + ".png");
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("ICON MANAGER ERROR: '" + www.error + "'");
			Debug.LogError("ICON MANAGER ERROR: Couldn't load '" + filename + "' at path '" + www.url + "'");
		}
		Texture2D tex = www.texture;
		if (tex == null)
		{
			yield return false;
		}

		int width = tex.width;
		int height = tex.height;
		Rect spriteRect = new Rect(0, 0, width, height);
		Sprite spriteSR = Sprite.Create(tex, spriteRect, new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect);
		Sprite spriteIMG = Sprite.Create(tex, spriteRect, Vector2.zero, pixelsPerUnit, 0, SpriteMeshType.FullRect);
		spriteSR.name = filename;
		spriteIMG.name = filename;
		spritesSR[filename] = spriteSR;
		spritesIMG[filename] = spriteIMG;
	}
}
