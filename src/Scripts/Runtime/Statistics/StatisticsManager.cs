/*
 * Singleton base for statistics. GenerateId returns _profileID as stored, which may be null or
 * empty, and SendData has an empty body.
 */
using System;
using UnityEngine;
using Engine.Base.Statstics;

namespace Engine.Base.Statstics
{
	public class StatisticsManager : Singleton<StatisticsManager> {
		protected string _profileID;
		
		public virtual string GenerateId()
		{
			if (String.IsNullOrEmpty(_profileID))
			{
			}
			return _profileID ;
		}
		
		public virtual void SendData()
		{
		}
	}
}
