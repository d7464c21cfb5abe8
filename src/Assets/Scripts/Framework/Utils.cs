/*
 * A static grab-bag of Unity helpers, plus a MonoBehaviour that advances particles in real time.
 * The helpers load images from StreamingAssets into UI images or sprite renderers and toggle
 * renderers, sorting layers and opacity across a hierarchy. They also parse space-separated
 * strings into numbers, vectors and colours, and read SpreadsheetML workbooks into padded row
 * lists. Further helpers wrap text in a TextMesh, convert between seconds and "m:ss" strings,
 * search hierarchies, and defer callbacks through coroutines started on a caller's MonoBehaviour.
 * Most parsers go through ToInt and ToFloat, so bad numeric text becomes 0 rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Utils
{
	public static class Separators
	{
		public const char Underscore = '_';
	}

	public static int UnixTimestamp
	{
		get
		{
			// Whole seconds since 1970-01-01 UTC, truncated toward zero by the int cast.
			return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		}
	}

	/// <summary>
	/// Coroutine: the caller must start it with StartCoroutine. It loads the file at
	/// streamingAssetsPath + path, so path must begin with a separator. It builds a centre-pivot
	/// sprite, assigns it to either target that is not null, then runs the callback.
	/// </summary>
	public static IEnumerator LoadImage(Image targetImg, string path, string fileName, Image inventoryDuplicate = null, System.Action action = null)
	{
		string longPath = "file:///" + Application.streamingAssetsPath + path;
		WWW www = new WWW(longPath);
		yield return www;

		Texture2D tex = www.texture;
		tex.wrapMode = TextureWrapMode.Clamp;
		int width = tex.width;
		int height = tex.height;
		Sprite newSprite = Sprite.Create(tex, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
		newSprite.name = fileName;

		if (targetImg != null)
		{
			targetImg.sprite = newSprite;
		}
		if (inventoryDuplicate != null)
		{
			inventoryDuplicate.sprite = newSprite;
		}
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// Uses a bottom-left pivot (Vector2.zero), then moves the renderer back by half the sprite's
	/// size so the image is centred on its parent's origin.
	/// </summary>
	public static IEnumerator LoadSprite(SpriteRenderer targetSR, string path, string fileName)
	{
		string longPath = "file:///" + Application.streamingAssetsPath + path;
		WWW www = new WWW(longPath);
		yield return www;

		Texture2D tex = www.texture;
		tex.wrapMode = TextureWrapMode.Clamp;
		int width = tex.width;
		int height = tex.height;
		Sprite newSprite = Sprite.Create(tex, new Rect(0f, 0f, width, height), Vector2.zero);
		newSprite.name = fileName;

		if (targetSR != null)
		{
			targetSR.sprite = newSprite;
			targetSR.transform.localPosition = new Vector2(-newSprite.bounds.size.x / 2f, -newSprite.bounds.size.y / 2f);
		}
	}

	/// <summary>
	/// Like the overload above, but with isBottomPivot set only x is centred. The current local y
	/// is kept, so the sprite's bottom edge stays where the object already sits.
	/// </summary>
	public static IEnumerator LoadSprite(SpriteRenderer targetSR, string path, string fileName, bool isBottomPivot = false)
	{
		string longPath = "file:///" + Application.streamingAssetsPath + path;
		WWW www = new WWW(longPath);
		yield return www;

		Texture2D tex = www.texture;
		int width = tex.width;
		int height = tex.height;
		Sprite newSprite = Sprite.Create(tex, new Rect(0f, 0f, width, height), Vector2.zero);
		newSprite.name = fileName;

		if (targetSR != null)
		{
			targetSR.sprite = newSprite;
			if (!isBottomPivot)
			{
				targetSR.transform.localPosition = new Vector2(-newSprite.bounds.size.x / 2f, -newSprite.bounds.size.y / 2f);
			}
			else
			{
				targetSR.transform.localPosition = new Vector2(-newSprite.bounds.size.x / 2f, targetSR.transform.localPosition.y);
			}
		}
	}

	/// <summary>
	/// Only the first character is upper-cased and the rest is left as is; null or "" yields "".
	/// </summary>
	public static string UppercaseFirst(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return string.Empty;
		}
		return char.ToUpper(s[0]) + s.Substring(1);
	}

	/// <summary>
	/// Changes only this object's own Renderer; children keep their sorting layer.
	/// </summary>
	public static void SetLayer(this GameObject obj, string name)
	{
		Renderer objRenderer = obj.GetComponent<Renderer>();
		if (objRenderer != null)
		{
			objRenderer.sortingLayerName = name;
		}
	}

	/// <summary>
	/// Reaches the object and its direct children only; grandchildren are untouched (see
	/// SetVisibleRecursively).
	/// </summary>
	public static void SetVisible(this GameObject obj, bool visible)
	{
		Renderer objRenderer = obj.GetComponent<Renderer>();
		if (objRenderer != null)
		{
			objRenderer.enabled = visible;
		}
		foreach (Transform child in obj.transform)
		{
			Renderer childRenderer = child.GetComponent<Renderer>();
			if (childRenderer != null)
			{
				childRenderer.enabled = visible;
			}
		}
	}

	public static void SetVisibleRecursively(this GameObject obj, bool visible)
	{
		Renderer objRenderer = obj.GetComponent<Renderer>();
		if (objRenderer != null)
		{
			objRenderer.enabled = visible;
		}
		foreach (Transform child in obj.transform)
		{
			SetVisibleRecursively(child.gameObject, visible);
		}
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so enumerating the transform while destroying
	/// is fine. The children still exist until then.
	/// </summary>
	public static void DestroyGameObjectChildren(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		foreach (Transform child in go.transform)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyImmediateGameObjectChildren(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		// DestroyImmediate detaches children at once, so the child list is copied first;
		// enumerating the live transform would skip entries as it shrinks.
		foreach (Transform child in go.transform.Cast<Transform>().ToList())
		{
			UnityEngine.Object.DestroyImmediate(child.gameObject);
		}
	}

	/// <summary>
	/// Sets alpha only, keeping RGB. SpriteRenderers are handled on self and direct children;
	/// TextMeshes on every active descendant.
	/// </summary>
	public static void SetOpacity(this GameObject obj, float opacity)
	{
		SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			Color color = spriteRenderer.color;
			color.a = opacity;
			spriteRenderer.color = color;
		}
		foreach (Transform child in obj.transform)
		{
			spriteRenderer = child.GetComponent<SpriteRenderer>();
			if (spriteRenderer != null)
			{
				Color childColor = spriteRenderer.color;
				childColor.a = opacity;
				spriteRenderer.color = childColor;
			}
		}
		TextMesh[] textMeshes = obj.GetComponentsInChildren<TextMesh>();
		foreach (TextMesh textMesh in textMeshes)
		{
			Color textColor = textMesh.color;
			textColor.a = opacity;
			textMesh.color = textColor;
		}
	}

	/// <summary>
	/// Pairs the words of two cells by position, e.g. "gold gems" and "5 x" yields {gold:5,
	/// gems:0}. A repeated key makes Dictionary.Add throw, and fewer values than keys throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static Dictionary<string, int> ExtractDataFromTwoCells(string str1, string str2)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		string[] keys = str1.Split(' ');
		string[] values = str2.Split(' ');
		for (int i = 0; i < keys.Length; i++)
		{
			result.Add(keys[i], ToInt(values[i]));
		}
		return result;
	}

	/// <summary>
	/// Returns the 3x3 inner intersections of a 4x4 grid above the bottom margin, column by column.
	/// E.g. on a 1000x1000 screen with margin 200, x is 250/500/750 and y is 400/600/800.
	/// </summary>
	public static List<Vector2> CalculateScreenGridPoints(int bottomMargin = 200)
	{
		List<Vector2> points = new List<Vector2>();
		float stepX = Screen.width / 4f;
		float stepY = (Screen.height - bottomMargin) / 4f;
		for (int x = 1; x < 4; x++)
		{
			for (int y = 1; y < 4; y++)
			{
				points.Add(new Vector3(stepX * x, stepY * y + bottomMargin, 0f));
			}
		}
		return points;
	}

	/// <summary>
	/// Despite the name, this is the renderer's world-space bounds size, not screen pixels.
	/// </summary>
	public static Vector2 GetPixelSize(this TextMesh instance)
	{
		Bounds bounds = instance.GetComponent<Renderer>().bounds;
		return new Vector2(bounds.size.x, bounds.size.y);
	}

	public static Vector2 ToVector2(this string instance)
	{
		Vector2 result = new Vector2();
		if (string.IsNullOrEmpty(instance))
		{
			return result;
		}
		// Splits on single spaces, so a double space yields an empty part that parses to 0, e.g.
		// "1  2" gives (1, 0). Missing components stay 0.
		string[] parts = instance.Split(' ');
		if (parts.Length > 0)
		{
			result.x = ToFloat(parts[0]);
		}
		if (parts.Length > 1)
		{
			result.y = ToFloat(parts[1]);
		}
		return result;
	}

	public static Vector3 ToVector3(this string instance)
	{
		Vector3 result = new Vector3();
		if (string.IsNullOrEmpty(instance))
		{
			return result;
		}
		string[] parts = instance.Split(' ');
		if (parts.Length > 0)
		{
			result.x = ToFloat(parts[0]);
		}
		if (parts.Length > 1)
		{
			result.y = ToFloat(parts[1]);
		}
		if (parts.Length > 2)
		{
			result.z = ToFloat(parts[2]);
		}
		return result;
	}

	public static Vector4 ToVector4(this string instance)
	{
		Vector4 result = new Vector4();
		if (string.IsNullOrEmpty(instance))
		{
			return result;
		}
		string[] parts = instance.Split(' ');
		if (parts.Length > 0)
		{
			result.x = ToFloat(parts[0]);
		}
		if (parts.Length > 1)
		{
			result.y = ToFloat(parts[1]);
		}
		if (parts.Length > 2)
		{
			result.z = ToFloat(parts[2]);
		}
		if (parts.Length > 3)
		{
			result.w = ToFloat(parts[3]);
		}
		return result;
	}

	/// <summary>
	/// Unparseable or null text returns 0, since TryParse leaves result 0 on failure.
	/// </summary>
	public static int ToInt(this string instance)
	{
		int result = 0;
		int.TryParse(instance, out result);
		return result;
	}

	public static float ToFloat(this string instance)
	{
		float result = 0f;
		// Invariant culture means "1.5" parses the same on every system locale; "1,5" fails and
		// returns 0.
		float.TryParse(instance, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		return result;
	}

	/// <summary>
	/// "1", "true" or "yes" (any case) give true; anything else gives false. A null argument throws
	/// at ToLowerInvariant.
	/// </summary>
	public static bool ToBool(this string instance)
	{
		if (instance == "1")
		{
			return true;
		}
		string lower = instance.ToLowerInvariant();
		return lower == "true" || lower == "yes";
	}

	public static Color ToColor(this string instance)
	{
		if (string.IsNullOrEmpty(instance))
		{
			return Color.white;
		}
		// Unlike the vector parsers, repeated spaces are dropped here. "1 0 0 0.5" gives
		// half-transparent red, and fewer than four numbers falls back to white.
		string[] parts = instance.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 4)
		{
			return Color.white;
		}
		return new Color(ToFloat(parts[0]), ToFloat(parts[1]), ToFloat(parts[2]), ToFloat(parts[3]));
	}

	/// <summary>
	/// Lazy iterator: FindObjectsOfType runs on first enumeration and covers active objects only.
	/// The test uses the renderer's world-space AABB, so overlapping objects can all match.
	/// </summary>
	public static IEnumerable<T> FindObjectsOnPosition<T>(Vector3 pos) where T : MonoBehaviour
	{
		T[] all = UnityEngine.Object.FindObjectsOfType<T>();
		foreach (T obj in all)
		{
			if (obj.GetComponent<Renderer>())
			{
				if (obj.GetComponent<Renderer>().bounds.Contains(pos))
				{
					yield return obj;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first match in FindObjectsOfType order, which is not necessarily the topmost
	/// visually; null if none.
	/// </summary>
	public static T FindObjectOnPosition<T>(Vector3 pos) where T : MonoBehaviour
	{
		T[] all = UnityEngine.Object.FindObjectsOfType<T>();
		foreach (T obj in all)
		{
			if (obj.GetComponent<Renderer>())
			{
				if (obj.GetComponent<Renderer>().bounds.Contains(pos))
				{
					return obj;
				}
			}
		}
		return null;
	}

	public static string GetXMLFromStreamingAssets(string filename)
	{
		string xml = string.Empty;
		xml = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, filename));
		return xml;
	}

	/// <summary>
	/// Returns sheets as lists of rows of cell strings. Rows and cells keep document order, with
	/// ss:Index gaps filled with "".
	/// </summary>
	public static List<List<List<string>>> ReadSpreadsheet(string filename)
	{
		List<List<List<string>>> sheets = new List<List<List<string>>>();
		XNamespace ns = "urn:schemas-microsoft-com:office:spreadsheet";
		XDocument doc = XDocument.Parse(GetXMLFromStreamingAssets(filename));

		foreach (XElement worksheet in doc.Root.Elements(ns + "Worksheet"))
		{
			List<List<string>> rows = new List<List<string>>();
			foreach (XElement row in worksheet.Element(ns + "Table").Elements(ns + "Row"))
			{
				List<string> cells = new List<string>();
				foreach (XElement cell in row.Elements())
				{
					int index = 0;
					XAttribute indexAttribute = cell.Attribute(ns + "Index");
					if (indexAttribute != null)
					{
						index = ToInt(indexAttribute.Value);
					}
					// ss:Index is 1-based: with one cell stored and Index=4, two blanks are added
					// so the new cell lands in position 4.
					while (cells.Count + 1 < index)
					{
						cells.Add(string.Empty);
					}
					if (cell.IsEmpty)
					{
						cells.Add(string.Empty);
					}
					else
					{
						cells.Add(cell.Value);
					}
				}
				rows.Add(cells);
			}
			sheets.Add(rows);

			// Pads every row to the widest row of its sheet so callers can index columns
			// uniformly; earlier sheets are simply re-checked on each pass.
			foreach (List<List<string>> sheet in sheets)
			{
				int maxCount = 0;
				foreach (List<string> sheetRow in sheet)
				{
					if (sheetRow.Count > maxCount)
					{
						maxCount = sheetRow.Count;
					}
				}
				foreach (List<string> sheetRow in sheet)
				{
					while (sheetRow.Count < maxCount)
					{
						sheetRow.Add(string.Empty);
					}
				}
			}
		}
		return sheets;
	}

	/// <summary>
	/// Same parsing as ReadSpreadsheet, but also collects each worksheet's name into sheetName in
	/// the same order as sheetContent.
	/// </summary>
	public static SheetData ReadSpreadsheetExpand(string filename)
	{
		List<List<List<string>>> sheets = new List<List<List<string>>>();
		SheetData data = new SheetData();
		data.sheetContent = new List<List<List<string>>>();
		data.sheetName = new List<string>();
		XNamespace ns = "urn:schemas-microsoft-com:office:spreadsheet";
		XDocument doc = XDocument.Parse(GetXMLFromStreamingAssets(filename));

		foreach (XElement worksheet in doc.Root.Elements(ns + "Worksheet"))
		{
			List<List<string>> rows = new List<List<string>>();
			foreach (XElement row in worksheet.Element(ns + "Table").Elements(ns + "Row"))
			{
				List<string> cells = new List<string>();
				foreach (XElement cell in row.Elements())
				{
					int index = 0;
					XAttribute indexAttribute = cell.Attribute(ns + "Index");
					if (indexAttribute != null)
					{
						index = ToInt(indexAttribute.Value);
					}
					while (cells.Count + 1 < index)
					{
						cells.Add(string.Empty);
					}
					if (cell.IsEmpty)
					{
						cells.Add(string.Empty);
					}
					else
					{
						cells.Add(cell.Value);
					}
				}
				rows.Add(cells);
			}
			sheets.Add(rows);

			foreach (List<List<string>> sheet in sheets)
			{
				int maxCount = 0;
				foreach (List<string> sheetRow in sheet)
				{
					if (sheetRow.Count > maxCount)
					{
						maxCount = sheetRow.Count;
					}
				}
				foreach (List<string> sheetRow in sheet)
				{
					while (sheetRow.Count < maxCount)
					{
						sheetRow.Add(string.Empty);
					}
				}
			}

			string sheetName = worksheet.ToString();
			string worksheetText = worksheet.ToString();
			// Takes the text between the first ':Name="' and the following quote in the serialized
			// element. A worksheet without that attribute throws IndexOutOfRangeException.
			sheetName = worksheetText.Split(new string[] { ":Name=\"" }, StringSplitOptions.None)[1].Split('"')[0].Trim();
			data.sheetName.Add(sheetName);
		}
		data.sheetContent = sheets;
		return data;
	}

	/// <summary>
	/// Word-wraps by appending words one at a time and measuring the rendered width against length
	/// scaled by lossyScale.x. When a word overflows, it moves to a new line. Returns the number of
	/// lines.
	/// </summary>
	public static int SetText(this TextMesh instance, string text, float length)
	{
		string[] words = text.Split(' ');
		string result = string.Empty;
		instance.text = string.Empty;
		float scaleX = instance.transform.lossyScale.x;
		int lineCount = 1;
		foreach (string word in words)
		{
			string previousText = instance.text;
			instance.text = instance.text + " " + word;
			if (instance.GetComponent<Renderer>().bounds.size.x > length * scaleX)
			{
				instance.text = previousText + "\n" + word;
				lineCount++;
			}
		}
		// Removes the leading space added before the first word.
		result = instance.text.Trim();
		instance.text = result;
		return lineCount;
	}

	/// <summary>
	/// Rounds up to whole seconds and formats as m:ss, dropping hours. E.g. 65.2 gives "1:06", 3700
	/// gives "1:40", -5.5 gives "-0:05".
	/// </summary>
	public static string TimeToString(float time)
	{
		int totalSeconds = Mathf.CeilToInt(time);
		bool isNegative = totalSeconds < 0;
		if (totalSeconds < 0)
		{
			totalSeconds = -totalSeconds;
		}
		int seconds = totalSeconds % 60;
		int minutes = (int)Mathf.Floor(totalSeconds / 60) % 60;
		if (isNegative)
		{
			return "-" + minutes + (seconds < 10 ? ":0" : ":") + seconds;
		}
		return minutes + (seconds < 10 ? ":0" : ":") + seconds;
	}

	public static IEnumerator PlayEffect(ParticleSystem effect, bool kill = false)
	{
		effect.Play();
		// Waits the system's duration in scaled time, so a zero timeScale holds the effect
		// playing.
		yield return new WaitForSeconds(effect.duration);
		effect.Stop();
		if (kill)
		{
			UnityEngine.Object.Destroy(effect.gameObject);
		}
	}

	public static void Log(string text)
	{
		Debug.Log(text);
	}

	public static Transform FindChildIncludingDeactivated(this Transform t, string name)
	{
		// Passing true includes inactive descendants, which Transform.Find would skip; the search
		// also includes t itself.
		Transform[] children = t.GetComponentsInChildren<Transform>(true);
		return children.FirstOrDefault(child => child.name == name);
	}

	public static IEnumerable<Transform> FindChildrenIncludingDeactivated(this Transform t, string name)
	{
		Transform[] children = t.GetComponentsInChildren<Transform>(true);
		return children.Where(child => child.name == name);
	}

	/// <summary>
	/// Copies public fields only, via GetFields. Properties and private serialized fields are not
	/// carried over, and reference-type fields end up shared with the original.
	/// </summary>
	public static T CopyComponent<T>(this T original, GameObject destination) where T : Component
	{
		Type type = original.GetType();
		Component copy = destination.AddComponent(type);
		FieldInfo[] fields = type.GetFields();
		foreach (FieldInfo field in fields)
		{
			field.SetValue(copy, field.GetValue(original));
		}
		return copy as T;
	}

	public static float GetScaleFactor(this RectTransform rt)
	{
		Transform parent = rt.parent;
		CanvasScaler scaler = null;
		// Walks up from the parent until a CanvasScaler is found. It logs an error and returns 0
		// if it reaches the root first.
		while (scaler == null)
		{
			if (parent == null)
			{
				Debug.LogError("Couldnt find canvas scaler");
				return 0f;
			}
			scaler = parent.GetComponent<CanvasScaler>();
			parent = parent.parent;
		}
		return scaler.scaleFactor;
	}

	/// <summary>
	/// Runs Function on the next frame. If target is null or destroyed, nothing runs. The catch
	/// covers only starting the coroutine; exceptions from Function happen later inside it.
	/// </summary>
	public static void WaitFrame(MonoBehaviour target, System.Action Function)
	{
		try
		{
			if (target)
			{
				target.StartCoroutine(WaitFrameCoroutine(Function));
			}
		}
		catch (Exception e)
		{
			Debug.Log("Wait frame Exception " + e.Message + e.StackTrace);
		}
	}

	/// <summary>
	/// With scaled time, a timeScale of 0 postpones the call indefinitely; ignoreTimescale switches
	/// to a real-time poll.
	/// </summary>
	public static void DelayedCall(this MonoBehaviour target, float delay, System.Action Function, bool ignoreTimescale = false)
	{
		if (!ignoreTimescale)
		{
			target.StartCoroutine(WaitTimeCoroutine(Function, delay));
		}
		else
		{
			target.StartCoroutine(WaitForRealSeconds(Function, delay));
		}
	}

	private static IEnumerator WaitFrameCoroutine(System.Action Function)
	{
		yield return null;
		Function();
	}

	/// <summary>
	/// Polls realtimeSinceStartup each frame, so it fires on the first frame at or past start +
	/// delay regardless of timeScale.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(System.Action Function, float delay)
	{
		float start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + delay)
		{
			yield return null;
		}
		Function();
	}

	private static IEnumerator WaitTimeCoroutine(System.Action Function, float delay)
	{
		yield return new WaitForSeconds(delay);
		Function();
	}

	/// <summary>
	/// First component of type T on this object whose enabled flag is true, or null.
	/// </summary>
	public static T GetActiveComponent<T>(this MonoBehaviour t) where T : MonoBehaviour
	{
		return t.GetComponents<T>().Where(IsEnabled).FirstOrDefault();
	}

	/// <summary>
	/// Truncates toward zero: 3.7 gives 3, and -3.7 gives -3, because C# % keeps the sign of x.
	/// </summary>
	public static float Div(float x)
	{
		x -= x % 1f;
		return x;
	}

	public static float GetAnimationClipDuration(this Animator controller, string animationName)
	{
		// Looks up the clip by name among the controller's clips; returns 0 seconds when absent.
		AnimationClip clip = controller.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == animationName);
		if (clip == null)
		{
			return 0f;
		}
		return clip.length;
	}

	/// <summary>
	/// The first part is minutes and the second seconds; later parts are scaled by 10^-(2i-2). E.g.
	/// "1:30:50" gives 60 + 30 + 0.5 = 90.5. float.Parse throws on non-numeric parts.
	/// </summary>
	public static float StringToTime(string timeText)
	{
		string[] parts = timeText.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
		float total = 0f;
		for (int i = 0; i < parts.Length; i++)
		{
			float multiplier = 1f;
			if (i == 0)
			{
				multiplier = 60f;
			}
			if (i > 1)
			{
				multiplier = (float)Math.Pow(10d, -1f * (2f * i - 2f));
			}
			total += float.Parse(parts[i], CultureInfo.InvariantCulture) * multiplier;
		}
		return total;
	}

	public static IEnumerable<T> FindObjectsInchildrenOfTypeIncludingDeactivated<T>(this Transform t) where T : Component
	{
		// Seeds with t's own component. Recursion then visits every descendant, active or not,
		// because enumerating a Transform includes inactive children; the set drops duplicate
		// adds.
		HashSet<T> found = new HashSet<T>() { t.GetComponent<T>() };
		foreach (Transform child in t)
		{
			found.Add(child.GetComponent<T>());
			found.UnionWith(FindObjectsInchildrenOfTypeIncludingDeactivated<T>(child));
		}
		return found;
	}

	/// <summary>
	/// Depth-first pre-order search including t itself; returns the first match, or null.
	/// </summary>
	public static Transform FindRecursive(this Transform t, string name)
	{
		if (t.name == name)
		{
			return t;
		}
		if (t.childCount == 0)
		{
			return null;
		}
		foreach (Transform child in t)
		{
			Transform found = FindRecursive(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Expects "scene_level", and text without '_' throws IndexOutOfRangeException. Scene 7
	/// subtracts 12 above 12, e.g. "7_14" gives 2. Otherwise ten per scene, e.g. "2_5" gives 15;
	/// levels above 10 use three per scene, e.g. "2_12" gives 5.
	/// </summary>
	public static int GenerateLevelNumber(string _levelName)
	{
		string[] parts = _levelName.Split('_');
		if (ToInt(parts[0]) == 7)
		{
			if (ToInt(parts[1]) > 12)
			{
				return ToInt(parts[1]) - 12;
			}
			return ToInt(parts[1]);
		}
		if (ToInt(parts[1]) > 10)
		{
			return (ToInt(parts[0]) - 1) * 3 + ToInt(parts[1]) - 10;
		}
		return (ToInt(parts[0]) - 1) * 10 + ToInt(parts[1]);
	}

	/// <summary>
	/// Same base formula as above without the above-10 and above-12 branches: "3","4" gives 24,
	/// scene 7 returns the level as is.
	/// </summary>
	public static int GenerateLevelNumber(string _sceneNo, string levelNo)
	{
		if (ToInt(_sceneNo) == 7)
		{
			return ToInt(levelNo);
		}
		return (ToInt(_sceneNo) - 1) * 10 + ToInt(levelNo);
	}

	private static bool IsEnabled<T>(T component) where T : MonoBehaviour
	{
		return component.enabled;
	}

	/// <summary>
	/// Non-generic subclasses let Unity serialize these events and show them in the inspector.
	/// </summary>
	[Serializable]
	public class Event : UnityEvent
	{
	}

	[Serializable]
	public class IntEvent : UnityEvent<int>
	{
	}

	[Serializable]
	public class FloatEvent : UnityEvent<float>
	{
	}

	[Serializable]
	public class StringEvent : UnityEvent<string>
	{
	}

	[Serializable]
	public class BoolEvent : UnityEvent<bool>
	{
	}
}

/// <summary>
/// Advances a ParticleSystem by real elapsed time so it animates while the game is paused
/// (timeScale 0). Call FireParticles to start.
/// </summary>
internal class AnimateParticlesWithoutTimeScale : MonoBehaviour
{
	double _lastTime;
	double _durationTime;

	ParticleSystem _particleSystem;
	bool _fired;
	bool _restart;

	void Awake()
	{
		_particleSystem = this.GetComponent<ParticleSystem>();
	}

	/// <summary>
	/// Resets timing so the first Update simulates with restart=true from the current real time.
	/// </summary>
	public void FireParticles()
	{
		_lastTime = Time.realtimeSinceStartup;
		_fired = true;
		_restart = true;
		_durationTime = 0;
	}

	void Update()
	{
		if (_fired)
		{
			float _dt = Time.realtimeSinceStartup - (float)_lastTime;
			// Simulates the real seconds since the last frame; restart is true only on the first
			// frame after FireParticles.
			_particleSystem.Simulate(_dt, /*withChildren = */true, /*restart = */ _restart);

			_durationTime += _dt;
			_lastTime = Time.realtimeSinceStartup;
			_restart = false;

			// Once the game runs with nonzero timeScale, manual simulation stops and the particles
			// are cleared, so normal playback does not overlap them.
			if (Time.timeScale != 0f)
			{
				_fired = false;
				_particleSystem.Clear();
			}

			// Stops after the system's duration of accumulated real time.
			if (_durationTime > _particleSystem.duration)
			{
				_fired = false;
			}
		}
	}
}
