/*
 * Inherits all statistics handling unchanged from the base StatisticsManager.
 */
using Engine.Base.Statstics;

namespace Engine.TM.Statistics
{
    public class TMStatisticsManager : StatisticsManager
    {
        public TMStatisticsManager()
            : base()
        { }
    }
}
