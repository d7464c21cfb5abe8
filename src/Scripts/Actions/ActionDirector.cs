/*
 * Director action that requests a set of scene items. Fire takes the item list from the current
 * movie scene's director event when there is one, randomizes grouped items, shows them in a
 * bubble, enables the matching set helpers and gives them to the inventory. OnComplete hides the
 * satisfaction meter, awards points when satisfaction is positive and records the mood. OnTimeout
 * adds a sound. ActionUseSceneObject delivers items later through DeliverRequireItem and
 * TryService.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PlayerProfileNS;

public class ActionDirector : ActionRequireItem {
    #region implemented abstract members of ActionRequireItem

    public override void Fire()
    {
        BaseFire();
        GetComponent<Character>()._satisfactionMetter.IsEnabled = true;

        Singleton<SoundManager>.Instance.TryPlaySound("actionRequireItem", 0f);
        var movScene = Singleton<TMLevel>.Instance.MovieSet.CurrentScene;
        MovieSceneData scene = null;
        if (movScene != null)
        {
            // Only the first event whose Character is "director" is used. Without one, aData.item
            // keeps its configured value.
            scene = 
                movScene.SceneConfigEvents
                .Where(e => e.Character == "director")
                .FirstOrDefault();
        }

        if (scene != null)
            aData.item = scene.Items;

        // Split() with no arguments splits on whitespace, so "cart lights prop_a" gives three
        // entries.
        originalRequireItemList = new List<string>(aData.item.Trim().Split());
        for (int i = 0; i < originalRequireItemList.Count; i++)
        {
            // Entries containing cart, lights or water stay as written. Every other entry becomes
            // a random member of its group, picked by TMLevel when codeRev exceeds 1 and by
            // BalanceSheet otherwise.
            if (originalRequireItemList[i].Contains("cart") || originalRequireItemList[i].Contains("lights") || originalRequireItemList[i].Contains("water"))
            {
                continue;
            }
            if (TMInitManager.codeRev > 1)
            {
                originalRequireItemList[i] = Singleton<TMLevel>.Instance.RandomGroupItem(originalRequireItemList[i], null);
            }
            else
            {
                originalRequireItemList[i] = Singleton<BalanceSheet>.Instance.RandomGroupItem(originalRequireItemList[i]);
            }
        }
        // ActionUseSceneObject checks this copy against delivered helpers, while
        // originalRequireItemList keeps the full request.
        recentRequireItemList = new List<string>(originalRequireItemList);

        try
        {
            // A missing achievement entry makes FirstOrDefault return null, and the resulting
            // exception is swallowed so Fire continues.
            if (!PlayerProfile.Data.Achievements.FirstOrDefault(a => a.id == "achi_mind_reader").completed)
            {
                CheckMindReaderAchievement();
            }
        }
        catch
        {

        }

        if (recentRequireItemList.Count > 0)
        {
            _imageBubble = this.GetComponent<Character>().GetTargetUsable().imageBubble;
            // The target usable's image bubble is preferred, and a group text bubble on the
            // character is the fallback.
            if ((bool)_imageBubble)
            {
                _imageBubble.CallBubble(this, recentRequireItemList, false);
            }
            else if (GetComponent<Bubble>() != null)
            {
                this.bubble = GetComponent<Bubble>().AddGroupBubble(recentRequireItemList);
            }
        }
        MovieSetController ctr = FindObjectOfType<MovieSetController>();
        if (ctr != null)
        {
            ctr.EnableHelpers(true, this.recentRequireItemList);
        }
        
        Inventory inventory = GetComponent<Inventory>();
        if (inventory != null)
        {
            // The inventory receives the full randomized list.
            inventory.AddItem(originalRequireItemList);
        }
        
        base.OnActionFire();
    }

    public override void OnComplete()
    {
        GetComponent<Character>()._satisfactionMetter.IsEnabled = false;
        Satisfaction satisfaction = GetComponent<Satisfaction>();
        if (satisfaction == null)
        {
            base.OnComplete();
            return;
        }

        satisfaction.HideMeter();

        // Points are added only when satisfaction is above zero, but the mood entry below is
        // written either way.
        if (satisfaction.SatisfactionLevel > 0)
        {
            int num = GetComponent<Satisfaction>().GetPoints();
            Singleton<TMLevel>.Instance.Score += num;
            Singleton<BonusManagerV2>.Instance.VisualizeBonus(GetComponent<Character>(), BonusManagerV2.BonusType.Points, num, 0);
        }
        // _hash is reset to hold just the mood, for example "mood" mapped to "75".
        _hash.Clear();
        _hash.Add("mood", GetComponent<Satisfaction>().SatisfactionLevel.ToString());
        base.OnComplete();
    }

    public override void OnTimeout()
    {
        base.OnTimeout();
        Singleton<SoundManager>.Instance.TryPlaySound("ActionDirectorTimeout", 0f);
    }
    #endregion
    
}
