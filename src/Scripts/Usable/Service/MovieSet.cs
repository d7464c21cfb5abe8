/*
 * Groups the rows of a movie set sheet into MovieScene objects by scene number and cycles through
 * them. Loading walks the keys in order and starts a new scene whenever the SceneID parsed from
 * "#id" changes. Afterwards each scene counts its actors. NextScene advances with wrap-around, and
 * CurrentScene and CurrentSceneId read the position.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Movie Set class represents an array of Movie Scenes i.e Act One, Act Two, and so on,
/// with all of their structure.
/// </summary>
public class MovieSet{
		/// <summary>
		/// Starts at -1, so the first NextScene returns scene 0. CurrentSceneId is 0 until then and
		/// 1-based afterwards.
		/// </summary>
		private int _currentSceneIndex; 	
		private List<MovieScene> _movieScenes;

		public MovieSet(Sheet movieSetSheet)
		{
				_currentSceneIndex = -1;
				_movieScenes = new List<MovieScene>();
				LoadMovieSetData(movieSetSheet);
		}

		#region Accesor methods
		public MovieScene NextScene {
				get {
						if(_movieScenes.Count <= 0)
							return null;

						// Wraps to the start, so with three scenes the order is 0, 1, 2, 0.
						if(_currentSceneIndex < _movieScenes.Count - 1)
								_currentSceneIndex++;
						else
								_currentSceneIndex = 0;

						return _movieScenes[_currentSceneIndex];
			}
		}
		
		public MovieScene CurrentScene {
				get {
						if(_movieScenes.Count <= 0)
								return null;
						// Before any NextScene the index is -1, which is treated as the first
						// scene.
						if(_currentSceneIndex <= 0)
								return _movieScenes[0];

						return _movieScenes[_currentSceneIndex];
				}
		}
				
		public int CurrentSceneId {
				get {
						return _currentSceneIndex + 1;
				}
		}
		#endregion
		
		#region Data loading
		//Assumes that data is ordered
		private	void LoadMovieSetData(Sheet movieSetSheet)
		{
				int actualScene = 0;
				foreach(string key in movieSetSheet.Keys)
				{
						if(string.IsNullOrEmpty(key))
								continue;

						MovieSceneData actualMsd = new MovieSceneData(movieSetSheet[key]);
						
						// A scene boundary is a change from the previous row's SceneID, so rows
						// must be grouped. Ids 1,1,2,1 yield three scenes.
						if(actualScene != actualMsd.SceneID)
						{
								_movieScenes.Add(new MovieScene());
								actualScene = actualMsd.SceneID;
						}
						
						_movieScenes[_movieScenes.Count-1].AddEvent(actualMsd);
				}
				
				foreach(MovieScene ms in _movieScenes)
				{
						// AddEvent does not count actors, so CheckData counts each scene's
						// non-director config events once here.
						ms.CheckData();
				}
		}
		
		#endregion
}
