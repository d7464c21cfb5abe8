/*
 * Represents one achievement tile. LoadAchiProfileData copies progress from the current profile,
 * the required value from AchievementManager.achievements, and the localized title and
 * description, then hides the tile when the required value is not above 0. Start attaches a
 * pointer-enter trigger that calls ShowAchiframe, which passes those values to the shared
 * AchievementInfoFrame. Start also highlights the icon while the id is absent from the profile's
 * Hints.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class AchievementObject : MonoBehaviour
{
    [Space(10)]
    [Header("Achi Object Components")]
    public Image unlockedIcon;
    public string achiID = string.Empty;
    public AchievementInfoFrame infoFrame;

    //Achi data
    private int _achiProgress = 0;
    private int _achiReqValue = 0;

    private string _achiTitle;
    private string _achiDescription;

    private bool _isCompleted;

    public Button button;

    [SerializeField]
    private Material _highlightMaterial;

    /// <summary>
    /// If no frame is assigned, a scene object named "AchievementPopup" supplies it.
    /// </summary>
    private void Start()
    {
        //In case is null, force find object in scene
        if(infoFrame == null)
        {
            GameObject obj = GameObject.Find("AchievementPopup");
            if(obj != null)
            {
                infoFrame = obj.GetComponent<AchievementInfoFrame>();
            }
        }

        // The hover trigger is only added when the button has no EventTrigger yet.
        if (!button.GetComponent<EventTrigger>())
        {
            // Ref.: https://docs.unity3d.com/ScriptReference/EventSystems.EventTrigger.Entry.html
            EventTrigger.Entry entry = new EventTrigger.Entry();

            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((data) => { ShowAchiframe(); });

            button.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
        }

        if (!PlayerProfile.Data.Hints.Contains(achiID))
        {
            unlockedIcon.material = _highlightMaterial;
        }
    }

    public void ShowAchiframe()
    {
        // Hovering removes the highlight material that Start applied.
        unlockedIcon.material = null;

        int achiProg, achiTotal;
        // For this id, both numbers are integer-divided by 1760. For example, progress 3520 and
        // requirement 8800 display as 2 of 5, and any remainder is dropped.
        if(achiID == "achi_cover_distance")
        {
            achiProg = _achiProgress / 1760;
            achiTotal = _achiReqValue / 1760;
        }
        else
        {
            achiProg = _achiProgress;
            achiTotal = _achiReqValue;
        }

        infoFrame.ShowInfoFrame(achiID, _achiTitle, _achiDescription, achiProg, achiTotal);
    }

    public void LoadAchiProfileData()
    {
        if (achiID != string.Empty)
        {
            var achievement = PlayerProfile.Data.Achievements.FirstOrDefault(a => a.id == achiID);

            if (achievement != null)
            {
                _achiProgress = achievement.progress;
                // Throws if achiID is not a key of AchievementManager.achievements, so
                // AchievementManager.Initialize must have run first.
                _achiReqValue = AchievementManager.Instance.achievements[achiID].Value;

                _achiTitle = Singleton<LangManager>.Instance[achiID + "_title"];
                _achiDescription = Singleton<LangManager>.Instance[achiID + "_description"];

                // Completion is derived from the numbers here rather than read from the record's
                // completed flag.
                _isCompleted = (_achiProgress >= _achiReqValue);
            }
            else
            {
                Debug.LogWarning("Achievement " + achiID + " profile data doesn't exist");
            }
        }
        else
        {
            Debug.LogWarning(gameObject.name + " - missing achievement ID");
        }

        //Turn off gameobject if its reqValue is not above 0
        gameObject.SetActive(_achiReqValue > 0);

        if (_isCompleted)
        {
            unlockedIcon.enabled = true;
        }
        else
        {
            unlockedIcon.enabled = false;
        }
    }
}
