using System;
using System.Collections.Generic;

/// <summary>
/// The Movie Scene class represents a set of MovieSceneData organized as an array
/// indexed by their TimeStamp used to spawn the scene actors acordingly.
/// </summary>
public class MovieScene
{
		private int _actorsCount;
		private int _currentTimelineEventIndex;
		private List<MovieSceneData> _sceneTimelineEvents;
		private List<MovieSceneData> _sceneConfigEvents;

		public MovieScene (List<MovieSceneData> timelineEvents)
		{
				_currentTimelineEventIndex = -1;
				_sceneTimelineEvents = new List<MovieSceneData>();
				_sceneConfigEvents = new List<MovieSceneData>();

				foreach (MovieSceneData msd in timelineEvents) {
						if (msd.TimeStamp == 0) {
								_sceneConfigEvents.Add(msd);
								if (msd.Character != "director")
										_actorsCount++;
						} else
							_sceneTimelineEvents.Add(msd);
				}
		}

		public MovieScene ()
		{
				_currentTimelineEventIndex = -1;
				_sceneTimelineEvents = new List<MovieSceneData>();
				_sceneConfigEvents = new List<MovieSceneData>();
		}
	
		#region Accesor methods
		public MovieSceneData NextTimelineEvent {
			get {
			_currentTimelineEventIndex++;
			if (_sceneTimelineEvents.Count == 0 || _currentTimelineEventIndex >= _sceneTimelineEvents.Count)
			{
					_currentTimelineEventIndex = -1;
					return null;
			}
			return _sceneTimelineEvents[_currentTimelineEventIndex];
			}
	}
		
		public List<MovieSceneData> SceneConfigEvents {
				get {
						return _sceneConfigEvents;
				}
		}
		
		public int ActorsCount {
				get {
						return _actorsCount;
				}
		}
		
		/// <summary>
		/// \brief Adds the Movie Scene data according to the timestamp of the event.
		/// </summary><param name="msd">Movie Scene Data with the timestamp and the act.</param>
		public void AddEvent (MovieSceneData msd)
		{
				if (msd.TimeStamp == 0)
						_sceneConfigEvents.Add(msd);
				else 
						_sceneTimelineEvents.Add(msd);
		}
		#endregion

		public void CheckData()
		{
				foreach(MovieSceneData msd in _sceneConfigEvents)
				{
						if(msd.Character != "director")
								_actorsCount++;
				}
		}
}
