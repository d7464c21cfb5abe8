/*
 * Shows a satisfaction level as a row of child images, one per two tenths, and blinks the last
 * image for an odd step. Each frame it anchors itself in viewport space above the character's
 * current bubble, or above the sprite when there is no bubble. The canvas scale used for the
 * bubble offset is read once the HUD has loaded, one frame later when the debug flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SatisfactionMetter : BubbleSpeechPrefab
{
    public Image[] images;    
    public Satisfaction satisfaction;    
    public bool isFixed;

    float _cycle = 0.5f;
    float _cycleCounter = 0;
    float _canvasScale;

    void Start ()
    {
        images = transform.GetComponentsInChildren<Image> ();

        Singleton<BaseSceneManager>.Instance.DoWhenHUDLoaded (DoWhenHUDLoaded);
    }

    void DoWhenHUDLoaded ()
    {
        if (TMStatics.debug) {
            Utils.WaitFrame (this, () => {
                _canvasScale = GameObject.Find ("Canvas").GetComponent <CanvasScaler> ().scaleFactor;
            });
        } else {
            _canvasScale = GameObject.Find ("Canvas").GetComponent <CanvasScaler> ().scaleFactor;
        }
        
    }

    public bool IsEnabled {
        set {
            this.gameObject.SetActive (value);
            this.enabled = value;
        }
    }

    public void Update ()
    {
        if (character != null) {
            if (satisfaction) {
                // Level 0 to 100 becomes 0 to 10 steps; for example, 47 gives 5.
                UpdateImages (Mathf.CeilToInt (satisfaction.SatisfactionLevel / 10f));
            }
            if (isFixed) {                
                return;
            }

            bubble = character.GetComponent<Bubble> ();
            GetComponent <RectTransform> ().transform.localScale = new Vector3 (1, 1, 1);
            // bubble is on and character canvas is on
            if (bubble != null && bubble.GetCurrentBubble () != null) {                                                 
                // Pixel offsets are scaled by the canvas factor into screen pixels, converted to
                // viewport units and halved before being added to the bubble's anchor.
                Vector2 satisfaction_pos = bubble.GetCurrentBubble ().GetComponent<RectTransform> ().anchorMax
                                          + 0.5f * (Vector2)Camera.main.ScreenToViewportPoint (new Vector2 (-125 * _canvasScale, (bubble.GetCurrentBubble ().GetComponent<RectTransform> ().rect.height + 20) * _canvasScale));
                GetComponent<RectTransform> ().anchorMin = satisfaction_pos;
                GetComponent<RectTransform> ().anchorMax = satisfaction_pos;
            } else { //canvas is on or bubble is off

                Vector2 satisfaction_pos = new Vector2 (character.gameObject.transform.position.x - 62.5f, character.gameObject.transform.position.y + character.sprite.GetComponent<SpriteRenderer>().sprite.bounds.extents.y + 1.5f);
                satisfaction_pos = Camera.main.WorldToViewportPoint (satisfaction_pos);
                GetComponent<RectTransform> ().anchorMin = satisfaction_pos;
                GetComponent<RectTransform> ().anchorMax = satisfaction_pos;
            }            
            
        } else {
            UpdateImages (0);
        }

    }        

    void UpdateImages (int level)
    {
        Image last = null;
        for (int i = 0; i < images.Length; i++) {
            // Image i shows when i <= level/2 - 0.1. Level 5 gives 2.4, so images 0, 1 and 2 show,
            // and image 2, the half step, blinks.
            if (i <= level / 2f - 0.1f) {
                images [i].gameObject.SetActive (true);
                last = images [i];
            } else {
                images [i].gameObject.SetActive (false);
            }
        }
        if (last && (level % 2 == 1)) {
            _cycleCounter -= Time.deltaTime;
            // The counter starts at 0, so the first frame shows the image and resets the counter
            // to 0.5. After that the image is off until the counter passes below 0.25, then on
            // until it resets.
            last.gameObject.SetActive (_cycleCounter < 0.5f * _cycle);
            if (_cycleCounter < 0) {
                _cycleCounter = _cycle;
            }
        }
    }
}
