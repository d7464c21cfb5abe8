using UnityEngine;
using System.Collections.Generic;
using System;

public class MovieSetController : MonoBehaviour {
		
		[SerializeField]
		private List<MovieSetHelperUsable> helpers; //ids of the helpers 
		
		//indicates what happens when playing the start timeline
		public Utils.IntEvent OnStartEvents;
		
		//Indicates what happens when resetting the movie set
		public Utils.IntEvent OnFailEvents;

		//Indicates what happens when an actor starts acting
		public Utils.IntEvent OnActorAct;

		//Indicates what happens when an actor leaves at the end of his scene
		public Utils.IntEvent OnActorLeave;

		//Indicates what happens when the movie is complete and the directors chair is used
		public Utils.IntEvent OnDirect;

		[SerializeField]
		private int _eventParam; //<the parameter for the evptr.
		[SerializeField]
		private List<SpriteRenderer> _spotlights; //A set of spotlights to help the user view what char needs to interact.
		
		private Usable _usable;
		private List<Action> _registeredActors;
		private StateBreak _movieSetState; //! The break state to re-enabled once the character is done. 
		private int _requireActors; //! It indicates how many actors are required to start the set timeline.
		private int _scenesPlayed;
		private int _scenesToPlay;
		private bool _movieSetEnabled;
		private int _scenesCompleted;
		private bool _isInit;

		public StateBreak MovieSetState
		{
				get { return _movieSetState; }
				set
				{
						_movieSetState = value;
						if (_movieSetState != null)
						{
								_movieSetState.Enabled = _movieSetEnabled;
								if(_movieSetEnabled == false || (_scenesPlayed >= _scenesToPlay && _scenesToPlay > 0))
								{
										if(_isInit)
										{
												_movieSetState.Enabled = false;
												DisableSet(_scenesPlayed >= _scenesToPlay && _scenesToPlay > 0);
										}
								}
						}

						if(_isInit == false)
						{
								_isInit = true;
								return;
						}
			}
		}

		public bool MovieSetEnabled
		{
				get { return _movieSetEnabled; }
				set
				{
						_movieSetEnabled = value;
						if (_movieSetState != null)
						{
								_movieSetState.Enabled = _movieSetEnabled;
						}
				}
		}
		
		public int ScenesPlayed
		{
				get { return _scenesCompleted;}
				set { 
						Singleton<TMLevel>.Instance.scenesPlayed = value;
						_scenesCompleted = value; 
				}
		}
		
		public int ScenesToPlay
		{
				get { return _scenesToPlay; }
		}

		public void InvokeStartEvents()
		{
				OnStartEvents.Invoke(_eventParam);
		}

		public void InvokeFailEvents()
		{
				OnFailEvents.Invoke(_eventParam);
		}

		public void InvokeActorActEvent(int index)
		{
				OnActorAct.Invoke(index);
		}

		public void InvokeActorLeaveEvent(int index)
		{
				OnActorLeave.Invoke(index);
		}

		public void InvokeDirectorEvent()
		{
				OnDirect.Invoke(_eventParam);
		}

		/// <summary>
		/// Enables all usables assigned to us as helpers
		/// </summary>
		public void EnableHelpers(bool state, List<string> targetHelpers = null)
		{
				if(state)
				{
						foreach(MovieSetHelperUsable helper in helpers)
						{
								if(targetHelpers != null)
								{
										if(targetHelpers.Contains(helper.gameObject.name))
										{
												helper.blockActions = !state;
												helper.GetComponent<Collider2D>().enabled = state;
										}
								}
								else
								{
										helper.blockActions = !state;
										helper.GetComponent<Collider2D>().enabled = state;
								}
						}
				}
				else
				{
						foreach(MovieSetHelperUsable helper in helpers)
						{
								if(helper == null)
										continue;
								helper.blockActions = !state;
								helper.GetComponent<Collider2D>().enabled = state;
						}
				}
		}

		/// <summary>
		/// Calls a group of random character to enact a movie 
		/// </summary>
		public void CallActors()
		{
				if(Singleton<TMLevel>.Instance.MovieSet == null)
						return;

				int i = 0;
				_scenesPlayed++;
				MovieScene scene = Singleton<TMLevel>.Instance.MovieSet.NextScene;


			foreach(MovieSceneData msd in scene.SceneConfigEvents)
			{
						MovieSceneData data = msd;
						Utils.DelayedCall(this, i * Singleton<TMLevel>.Instance.GetActorsDelay(), () =>
						{
								Singleton<ActionManager>.Instance.CreateAction(data);
						}, false);
						i++;
			}
		}

		/// <summary>
		/// Dismisses the actors who didn't achieve to help us out. If ignore is set then it won't dismiss that actor.
		/// </summary>
		/// <param name="ignore">Actor.</param>
		public void DismissActors(Action ignore = null, bool failed = false)
		{
				float i = 0;

				foreach(Action action in _registeredActors)
				{
						if(action == ignore)
								continue;
						if(((object)action) is ActionActorRequireItem)
								(((object)action) as ActionActorRequireItem).ForceTimeout(i);

						if(((object)action) is ActionAct)
								(((object)action) as ActionAct).ForceTimeout(failed, i);

						i += 0.7f;								
				}

				_registeredActors.Clear();

				if(_usable != null)
				{
						UsableState us = null;
						us = _usable.GetCurrentState();
						if(us != null && us is StateSetRequireActors && ignore is ActionActorRequireItem)
								(us as StateSetRequireActors).OnActorsFailed();
						
				}
				
				HideSpotlights();
		}
		
		/// <summary>
		/// Registers the actor to the group of actors performing on this Movie Set.
		/// Once all of the required actors are here the movie set starts.
		/// </summary>
		/// <param name="actor">Actor.</param>
		public void RegisterActor(Action actor)
		{
				_registeredActors.Add(actor);
				//show the state of this usable by calling the state.
				if(_usable != null)
				{
						UsableState us = null;
						us = _usable.GetCurrentState();
						if(us != null && us is StateSetRequireActors && actor is ActionAct)
								(us as StateSetRequireActors).OnActorRegistered();
				}
		}
		
		public void UnregisterActor(Action actor)
		{
				if(_registeredActors.Contains(actor))
						_registeredActors.Remove(actor);
		}

		/// <summary>
		/// display the contextual spotlights, in order to draw attention to those who are performing. 
		/// </summary>
		public void ShowSpotlights()
		{
				if(Singleton<TMLevel>.Instance.MovieSet == null)
						return;

				if(_spotlights.Count <= 0)
						return;

				for(int i = 0; i < _spotlights.Count; i++)
				{
						if(i < Singleton<TMLevel>.Instance.MovieSet.CurrentScene.ActorsCount)
								_spotlights[i].enabled = true;
				}
		}

		public void HideSpotlights()
		{
				foreach(SpriteRenderer sr in _spotlights)
				{
						sr.enabled = false;
				}
		}

		public void SetSpotlightActive(Node targetNode,bool newState)
		{
				SpriteRenderer sRend = targetNode.GetComponentInChildren<SpriteRenderer>();
				if(sRend != null)
						sRend.enabled = newState;
		}
	
		#region  MonoBehaviour methods
		void Awake()
		{	
				_isInit = false;
				_movieSetEnabled = false;
				_registeredActors = new List<Action>(3);
				_scenesPlayed = 0;
				_scenesCompleted = 0;
				_scenesToPlay = Singleton<TMLevel>.Instance.GetScenesAmount();

				if(Singleton<TMLevel>.Instance.MovieSet != null)
				{
						if(TMStatics.debug == true)
						{
								Utils.DelayedCall(this, 1.0f, () =>
						   		{
										_requireActors = Singleton<TMLevel>.Instance.MovieSet.CurrentScene.ActorsCount;
									
								},false);
						}
						else
						{
								_requireActors = Singleton<TMLevel>.Instance.MovieSet.CurrentScene.ActorsCount;
						}
				}

				_usable = GetComponent<Usable>();

				TMLevel.OnDayEnd += new TMLevelGenericEvHandler (OnDayEndHandler);

				HideSpotlights();
				EnableHelpers(false);
		}

		void OnDestroy()
		{
				TMLevel.OnDayEnd -= new TMLevelGenericEvHandler (OnDayEndHandler);
		}
		#endregion

		private void OnDayEndHandler ()
		{
				MovieSetEnabled = false;
		}

		private void DisableSet(bool givesBonus)
		{		
				Utils.DelayedCall(this, 3.2f, () =>
				{			
						if(_usable != null && _usable.nodeNPC.Character != null)
						{
								ActionDirectorWait adw = _usable.nodeNPC.Character.GetComponent<ActionDirectorWait>();
								if(adw != null)
								{
										adw.TryService();
								}
						}
				}, false);
		}
}
