/*
 * Counts the table brawls in progress by listening to the static StateTableBrawl start, success
 * and fail events, and any failed brawl ends the level. The count feeds two shared settings: the
 * global satisfaction speed modifier and the zoom of the CameraShaker on the main camera. On a
 * failure, End freezes the scene: it closes speech bubbles, removes counters and sends each
 * eligible NPC either into a brawl or out of the tavern. It then stops the timeline and starts the
 * ShowOff coroutine, which reveals scenery one piece at a time and then finishes the level. Awake
 * must run before any brawl event fires, because the count setter writes to the camera effect it
 * caches.
 */
namespace TM.Tavern
{
    using Engine.TM.UI;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class BrawlManager : MonoBehaviour
    {
        /// <summary>
        /// Tables that can host a brawl; a table whose brawl fails is taken out of this list.
        /// </summary>
        public List<Usable> brawlTables = new List<Usable>();
        public List<GameObject> objectsToAnimate = new List<GameObject>();
        [Range(0f, 1f)]
        public float brawlStartPercentage = 0.66f;
        [SerializeField]
        private float _satisfactionDropSpeedModifier = 0.1f;
        [SerializeField]
        private float _animationsInterval = 0.3f;
        [SerializeField]
        private float _timeToLevelEnd = 3f;
        public float brawlCalmMaxIncrement = 1f;
        public float brawlCalmIncrementSpeed = 1f;

        /// <summary>
        /// Any positive count sets the satisfaction modifier to 1 minus the drop modifier (0.9 with
        /// the default 0.1), and zero or below restores 1. The shaker zoom is always twice the
        /// count, so three running brawls give a zoom of 6.
        /// </summary>
        private int BrawlCount
        {
            get { return _brawlCount; }
            set
            {
                if (value > 0)
                {
                    Satisfaction.globalSatisfactionSpeedModifier = 1 - _satisfactionDropSpeedModifier;
                }
                else
                {
                    Satisfaction.globalSatisfactionSpeedModifier = 1f;
                }
                _brawlCount = value;
                _effect.zoom = _brawlCount * 2;
            }
        }
        private void Awake()
        {
            Instance = this;
            SubscribeToEvents();
            // Cached here because every write to BrawlCount uses it, so the main camera must carry
            // a CameraShaker.
            _effect = Camera.main.GetComponent<CameraShaker>();
        }

        private void OnDestroy()
        {
            Instance = null;
            // The events are static, so without this they would keep calling handlers on a
            // destroyed manager.
            UnsubscribeFromEvents();
        }

        private void SubscribeToEvents()
        {
            StateTableBrawl.OnBrawlFail += StateTableBrawl_OnBrawlFail;
            StateTableBrawl.OnBrawlStart += StateTableBrawl_OnBrawlStart;
            StateTableBrawl.OnBrawlSucces += StateTableBrawl_OnBrawlSucces;
        }

        private void UnsubscribeFromEvents()
        {
            StateTableBrawl.OnBrawlFail -= StateTableBrawl_OnBrawlFail;
            StateTableBrawl.OnBrawlStart -= StateTableBrawl_OnBrawlStart;
            StateTableBrawl.OnBrawlSucces -= StateTableBrawl_OnBrawlSucces;
        }


        /// <summary>
        /// The sender must be a StateTableBrawl with a Usable on the same object, since the cast
        /// result is used without a check.
        /// </summary>
        private void StateTableBrawl_OnBrawlFail(object sender)
        {
            BrawlCount--;

            var table = sender as StateTableBrawl;
            brawlTables.Remove(table.GetComponent<Usable>());

            End();
        }

        private void StateTableBrawl_OnBrawlStart(object sender)
        {
            BrawlCount++;
        }

        private void StateTableBrawl_OnBrawlSucces(object sender)
        {
            BrawlCount--;
        }

        /// <summary>
        /// The steps run in this order: lock and close bubbles, remove counters, reassign
        /// characters, stop the timeline, start the show-off, and finally strip Controllable
        /// components.
        /// </summary>
        private void End()
        {
            foreach (var bubble in FindObjectsOfType<ImageBubble>())
            {
                bubble.Block();
                bubble.CloseBubble(true);
            }

            foreach (var counter in FindObjectsOfType<RotatingCounter>())
            {
                Destroy(counter.gameObject);
            }

            BrawlFailCharacterHandler();
            Singleton<TMLevel>.Instance.TimelineStop();
            StartCoroutine(ShowOff());
            // This destroys only the Controllable component, so the objects stay in the scene but
            // can no longer be controlled.
            foreach (var controllable in FindObjectsOfType<Controllable>())
            {
                Destroy(controllable);
            }
        }

        /// <summary>
        /// The loop step is Random.Range(1, 3), an integer range whose upper bound is excluded, so
        /// each step is 1 or 2. With five objects and steps 2, 1, 2, the objects at indices 0, 2
        /// and 3 are shown.
        /// </summary>
        private IEnumerator ShowOff()
        {
            var animations = new List<GameObject>();

            for (int i = 0; i < objectsToAnimate.Count; i += UnityEngine.Random.Range(1, 3))
            {
                animations.Add(objectsToAnimate[i]);
            }

            foreach (var o in animations)
            {
                var particles = o.GetComponent<ParticleSystem>();

                o.SetActive(true);
                if (particles)
                {
                    particles.Play();
                }

                var anim = o.GetComponent<Animator>();
                if (anim)
                {
                    anim.SetTrigger("Show Trigger");
                }

                var targetObject = o.GetComponent<TargetObject>();
                if (targetObject && targetObject.target)
                {
                    targetObject.target.SetActive(false);
                }

                // Each revealed object raises the count, so the camera zoom grows by 2 per object.
                BrawlCount++;
                yield return new WaitForSeconds(_animationsInterval);
            }

            // After the last reveal the coroutine waits _timeToLevelEnd seconds of scaled time
            // before the level is finished.
            yield return new WaitForSeconds(_timeToLevelEnd);
            Singleton<TMLevel>.Instance.FinishLevel();
        }

        private void BrawlFailCharacterHandler()
        {
            // Only non-player characters that are not following a leader and do not already carry
            // ActionBrawl are affected.
            var characters = FindObjectsOfType<Character>().Where(c =>
            {
                return (c.characterType != Character.CharacterType.playable &&
                        c.leader == null &&
                        c.GetComponent<ActionBrawl>() == null);
            });

            foreach (var character in characters)
            {
                // A positive "#brawlHearts" config value makes the character join a brawl;
                // anything else sends it away.
                var charActive = character.characterData.cfg["#brawlHearts"];
                if (Utils.ToInt(charActive) > 0)
                {
                    Usable target = character.GetTargetUsable();
                    // If the character's own target is a table group, that table turns into a
                    // brawl unless it already is one. Its UsableState is replaced by a
                    // StateTableBrawl with isFinite set to false.
                    if(target != null && target.CompareTag("TableGroup"))
                    {
                        if(target.GetComponent<StateTableBrawl>())
                        {
                            continue;
                        }

                        Destroy(target.GetComponent<UsableState>());
                        var brawlState = target.gameObject.AddComponent<StateTableBrawl>();
                        brawlState.isFinite = false;
                    }
                    else
                    {
                        // Otherwise a random table that is already brawling is chosen;
                        // Random.Range with integers excludes the upper bound, so every index is
                        // valid.
                        var tables = FindObjectsOfType<StateTableBrawl>();
                        var table = tables[Random.Range(0, tables.Length)];

                        if (table)
                        {
                            // Every Action on the character is removed first, so its current
                            // behaviour stops before it walks to the table.
                            var components = character.GetComponents<Action>();
                            for (int i = 0; i < components.Length; ++i)
                            {
                                Destroy(components[i]);
                            }

                            var node = table.GetComponent<Usable>().nodeNPC;

                            character.MoveToNode(node);

                            var charLeader = character.GetComponent<CharacterLeader>();
                            if (charLeader)
                            {
                                // Follower i goes to follower node i, so the table's NPC node
                                // needs at least as many follower nodes as the leader has
                                // followers.
                                for (int i = 0; i < charLeader.followers.Count; i++)
                                {
                                    charLeader.followers[i].MoveToNode(node.followerNodes[i]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    character.ForceLeave();
                }
            }
        }
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null whenever no manager is alive.
        /// </summary>
        public static BrawlManager Instance = null;
        private CameraShaker _effect;
        private int _brawlCount;
    }
}
