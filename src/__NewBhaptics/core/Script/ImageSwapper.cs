using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Can only look up sprites by string specified in list
/// </summary>
public class ImageSwapper : MonoBehaviour
{
    /// <summary>
    /// List of sprites
    /// </summary>
    public List<IndexedSprite> achiIcons = new List<IndexedSprite>();

    /// <summary>
    /// Looks for sprite by id, if not found -> returns null
    /// </summary>
    /// <param name="achiId"> id of sprite </param>
    /// <returns></returns>
    public Sprite SwapAchiIcon(string achiId)
    {
        var spr = achiIcons.FirstOrDefault(aS => aS.id == achiId);
        return spr != null ? spr.sprite : null;
    }

    [System.Serializable]
    public class IndexedSprite
    {
        public string id;
        public Sprite sprite;
    }
}
