/*
 * One inventory slot that shows an item icon when it has an item id and hides its image when
 * empty. Clicks are raised through a static event shared by every slot.
 */
using Engine;
using Engine.Base;
using Engine.Base.UI;
using Engine.TM.UI;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace Engine.TM.UI
{
    public delegate void UIEventHandler(object sender);
    public class InventorySlot : MonoBehaviour
    {
        public InventorySlot friend;
        public string itemId;

        /// <summary>
        /// Static, so one subscription hears clicks from every slot; the sender is the clicked
        /// slot.
        /// </summary>
        public static event UIEventHandler OnClickEv;

        private Image _image;

        /// <summary>
        /// Caches the Image; UpdateSlot returns early until Init has run.
        /// </summary>
        public void Init(string id = "")
        {
            this.itemId = id;
            _image = gameObject.GetComponent<Image>();
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        /// <summary>
        /// Gray means half alpha. The icon key is the text before the first ':', e.g. "cake:2"
        /// loads "cake".
        /// </summary>
        public void UpdateSlot(bool forceGray = false)
        {
            if (_image == null)
            {
                return;
            }

            if (forceGray)
            {
                _image.color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                _image.color = Color.white;
            }


            if (!string.IsNullOrEmpty(itemId))
            {
                _image.enabled = true;
                Singleton<IconManager>.Instance.LoadSprite(
                    _image, itemId.Split(':').First());
            }
            else
            {
                _image.enabled = false;
            }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(itemId);
        }

        public void OnClick()
        {
            if (OnClickEv != null)
            {
                OnClickEv(this);
            }
        }


    }
}
