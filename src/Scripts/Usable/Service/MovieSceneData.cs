using System;
using UnityEngine;

/// <summary>
/// Represents the actor by id who acts at given timestamp in 
/// a given list of actions while playing a Movie Scene Function.
/// 
/// <remarks>
/// 		There are cases where the acts by the same actor overlaps.
/// </remarks>
/// 
/// </summary>
public class MovieSceneData
{
		private int _sceneID;
		/// <summary>
		///represents the event Id of the scene <see cref="MovieSceneData"/>
		/// </summary>
		private int _eventID;
		/// <summary>
		/// represents the timestamp at which he is required to act <see cref="MovieSceneData"/>
		/// </summary>
		private float _timeStamp;
		/// <summary>
		/// represents the id of the character <see cref="MovieSceneData"/>
		/// </summary>
		private string _character;
		/// <summary>
		/// represents the item id of the character whose are required to be interacted. <see cref="MovieSceneData"/>
		/// </summary>
		private string _items;
		/// <summary>
		/// represents the id of the animation <see cref="MovieSceneData"/>
		/// </summary>
		private string _animation;
		/// <summary>
		/// the dialogue indicate how long the character shall play the animation in order to display the dialogue.
		/// </summary>
		private string _dialogue;
		/// <summary>
		/// represents the act number within the timestamp.
		/// </summary>
		private string _action;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MovieSceneData"/> class.
		/// </summary>
		/// <param name='row'>
		/// Sheet row holding the event data.
		/// </param>
		public MovieSceneData (Sheet.Row row)
		{
				string[] eventStrings = row["#id"].ToString().Split(new string[]{"_"},StringSplitOptions.RemoveEmptyEntries);
				int.TryParse(eventStrings[0], out _sceneID);
				int.TryParse(eventStrings[1], out _eventID);
				 _timeStamp = Utils.StringToTime(row["#time"].ToString ());
				_character = row["#character"].ToString();
				_items = row["#items"].ToString();
				_animation = row["#animation"].ToString();
				_dialogue	= row["#dialogue"].ToString();
				_action = row["#action"].ToString();
		}

		public MovieSceneData (MovieSceneData msd)
		{
				_sceneID = msd.SceneID;
				_eventID = msd.EventID;
				_timeStamp = msd.TimeStamp;
				_character = msd.Character;
				_items	= msd.Items;
				_animation = msd.Animation;
				_dialogue = msd.Dialogue;
				_action = msd.Action;
		}
		
		#region Accessor methods
		public int SceneID {
			get {
					return _sceneID;
			}
		}

		public int EventID {
				get {
						return _eventID;
				}
		}

		public float TimeStamp {
				get {
						return _timeStamp;
				}
		}

		public string Character {
				get {
						return _character;
				}
		}
		
		public string Items {
				get {
						return _items;
				}
		}
		
		public string Animation {
				get {
						return _animation;
				}
		}

		public string Dialogue {
				get {
						return _dialogue;
				}
		}
		
		public string Action {
				get {
						return _action;
				}
		}
		#endregion
}
