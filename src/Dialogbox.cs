/*
 * Shows a modal confirmation panel with up to three buttons. Choice activates the panel and sets
 * the question text. It binds each supplied callback to its button as a pointer-up trigger that
 * runs the callback and then closes the panel. The discard and cancel buttons are hidden when
 * their callback is null. Instance finds the scene's Dialogbox lazily and caches it in a static
 * field. ClosePanel hides the panel unless overrideClose is set, and subclasses may override it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Dialogbox : MonoBehaviour
{
    public Text question;
    public Image iconImage;
    public Text iconName;
    public Button confirmButton;
    public Button discardButton;
    public Button cancelButton;
    public GameObject dialogBoxObject;
    public bool overrideClose = false;
    private static Dialogbox dialogBox;

    /// <summary>
    /// Caches the Dialogbox found by the scene search. On a miss it logs an error and returns null,
    /// and it searches again on the next call.
    /// </summary>
    public static Dialogbox Instance()
    {
        if (!dialogBox)
        {
            dialogBox = FindObjectOfType(typeof(Dialogbox)) as Dialogbox;
            if (!dialogBox)
                Debug.LogError("There needs to be one active Dialogbox script on a GameObject in your scene.");
        }

        return dialogBox;
    }

    public void Awake()
    {
        Singleton<LangManager>.Instance.TranslateTextObjects(null);
    }
    /// <summary>
    /// 增加button点击事件
    /// </summary>
    public void Choice(string question, UnityAction confirmEvent, UnityAction discardEvent = null, UnityAction cancelEvent = null, bool isImageActive = false)
    {
        this.dialogBoxObject.SetActive(true);

        #region confirm
        EventTrigger ConfirmTrigger = this.confirmButton.GetComponent<EventTrigger>();
        if (ConfirmTrigger == null)
        {
            ConfirmTrigger = this.confirmButton.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry ConfirmPointerUpEntry = new EventTrigger.Entry();
        ConfirmPointerUpEntry.eventID = EventTriggerType.PointerUp;
        // Runs on pointer release instead of the Button's onClick. confirmEvent must be non-null,
        // since it is called without a check.
        ConfirmPointerUpEntry.callback.AddListener((BaseEventData) =>
            {
                confirmEvent();
                this.ClosePanel();
            });
        // Clearing before adding leaves exactly one pointer-up entry, so callbacks from earlier
        // Choice calls don't fire again.
        ConfirmTrigger.triggers.Clear();
        ConfirmTrigger.triggers.Add(ConfirmPointerUpEntry);
        #endregion
        #region discard
        // With a null discardEvent the button's previous trigger stays in place, but the button is
        // hidden further down.
        if (discardEvent != null)
        {

            EventTrigger DiscardTrigger = this.discardButton.GetComponent<EventTrigger>();
            if (DiscardTrigger == null)
            {
                DiscardTrigger = this.discardButton.gameObject.AddComponent<EventTrigger>();
            }
            EventTrigger.Entry DiscardPointerUpEntry = new EventTrigger.Entry();
            DiscardPointerUpEntry.eventID = EventTriggerType.PointerUp;
            DiscardPointerUpEntry.callback.AddListener((BaseEventData) =>
                {
                    discardEvent();
                    this.ClosePanel();
                });
            DiscardTrigger.triggers.Clear();
            DiscardTrigger.triggers.Add(DiscardPointerUpEntry);
        }
        #endregion
        #region cancel
        if (cancelEvent != null)
        {
            EventTrigger CancelTrigger = this.cancelButton.GetComponent<EventTrigger>();
            if (CancelTrigger == null)
            {
                CancelTrigger = this.cancelButton.gameObject.AddComponent<EventTrigger>();
            }
            EventTrigger.Entry CancelPointerUpEntry = new EventTrigger.Entry();
            CancelPointerUpEntry.eventID = EventTriggerType.PointerUp;
            CancelPointerUpEntry.callback.AddListener((BaseEventData) =>
                {
                    cancelEvent();
                    this.ClosePanel();
                });
            CancelTrigger.triggers.Clear();
            CancelTrigger.triggers.Add(CancelPointerUpEntry);
        }
        #endregion

        //set question
        if (this.question != null)
        {
            this.question.text = question;
        }

        // The icon is only ever hidden here. Passing true leaves it in whatever state it already
        // has.
        if (!isImageActive)
        {
            //iconImage
            if (this.iconImage != null)
                this.iconImage.gameObject.SetActive(false);
        }
        //active 3 buttons
        this.confirmButton.gameObject.SetActive(true);

        if (discardEvent != null)
        {
            this.discardButton.gameObject.SetActive(true);
        }
        else
        {
            this.discardButton.gameObject.SetActive(false);
        }
        // Unlike discardButton, cancelButton may be unassigned.
        if (this.cancelButton != null)
        {
            if (cancelEvent != null)
            {
                this.cancelButton.gameObject.SetActive(true);
            }
            else
            {
                this.cancelButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Every button callback ends here, so setting overrideClose keeps the panel open after a
    /// choice.
    /// </summary>
    public virtual void ClosePanel()
    {
        if (!overrideClose)
            this.dialogBoxObject.SetActive(false);
    }

}
