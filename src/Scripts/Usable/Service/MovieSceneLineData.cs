/*
 * Parses one sheet row into a start time in seconds and parallel per-actor lists of animation and
 * quote. Slot 0 comes from "#main" and slots 1..count come from "#actor1".."#actorN". The indexer
 * returns both strings for one slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieSceneLineData {

	public int actorsCount;
	public float startTime;
	public List<string> actorAnim;
	public List<string> actorQuote;

		public MovieSceneLineData (Sheet.Row eventRow, int count = 5)
		{
				// One slot for the main entry plus count actors. The default 5 gives six slots
				// that read "#main" and "#actor1".."#actor5".
				actorsCount = count + 1;
		
				actorAnim = new List<string>(actorsCount);
				actorQuote = new List<string>(actorsCount);

				// "#start" is read as minutes:seconds, for example "1:30" gives 1*60 + 30 = 90.
				string[] time = eventRow["#start"].Split(new string[]{":"}, System.StringSplitOptions.RemoveEmptyEntries);

				startTime = (Utils.ToFloat(time[0]) * 60f) + Utils.ToFloat(time[1]);

				for(int i = 0; i < actorsCount; ++i)
				{
						string[] actorData = new string[2];
						if(i == 0)
								actorData = eventRow["#main"].Split(new string[]{"::"}, System.StringSplitOptions.RemoveEmptyEntries);
						else
								actorData = eventRow["#actor" + i.ToString()].Split(new string[]{"::"}, System.StringSplitOptions.RemoveEmptyEntries);

						actorAnim.Insert(i, actorData[0]);
						actorQuote.Insert(i, actorData[1]);
				}
		}
	/// <summary>
	///  	0 - main 
	///		1 - balda
	///		2 - sebastian
	///		3 - vincent
	///		4 - bernard
	/// </summary>
	/// <value>The <see cref="MovieSceneLineData"/>.</value>
	/// <param name="index">Index.</param>
		public string[] this[int index]
		{
				get
				{
						// A new array on each call, so changing it leaves the stored lists
						// untouched.
						string[] quote = new string[2];
						quote[0] = actorAnim[index];
						quote[1] = actorQuote[index];
						return quote;
				}
		}
}
