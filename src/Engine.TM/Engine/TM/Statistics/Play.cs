/*
 * Records one play of a level: its difficulty, its start and end times, stars, score, skip and
 * side-objective times, and a list of named counters. Counters are keyed by the pair of statistic
 * ID and sub-ID and are created on first use, so IncrementStat and SetStat never fail on an
 * unknown key. Both classes turn themselves into comma-separated value text through ToString, with
 * quoted strings and NULL for absent values, so the text can be spliced into a larger statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.TM.Statistics
{
    public class Play
    {
        public readonly string level;

        public int difficulty;

        public DateTime? dateTimeStart;

        public DateTime? dateTimeEnd;

        /// <summary>
        /// Null means no star rating was recorded, and ToString writes it as NULL.
        /// </summary>
        public int? stars;

        public int score;

        public DateTime? introSkipDateTime;

        public DateTime? outroSkipDateTime;

        public DateTime? sideObjectiveTime;

        public bool sideObjectiveDone;

        public DateTime? mouse;

        public List<PlayStatistic> playStatistics;

        public Play(string level, int difficulty)
        {
            this.level = level;

            this.difficulty = difficulty;

            playStatistics = new List<PlayStatistic>();
        }

        public void IncrementStat(string ID, string subID = null)
        {
            // A match needs both IDs to be equal, so a null subID matches only null and not an
            // empty string, and the two make separate entries.
            PlayStatistic stat = playStatistics.FirstOrDefault(s => s.statID == ID && s.subID == subID);
            if (stat == null)
            {
                stat = new PlayStatistic(ID, subID);
                playStatistics.Add(stat);
            }
            // The ++ operator changes the count on the same instance and returns it, so the entry
            // already in the list is the one that gets incremented.
            stat++;
        }

        public void SetStat(int val, string ID, string subID = null)
        {
            PlayStatistic stat = playStatistics.FirstOrDefault(s => s.statID == ID && s.subID == subID);
            if (stat == null)
            {
                stat = new PlayStatistic(ID, subID);
                playStatistics.Add(stat);
            }
            // Overwrites the count rather than adding to it, whether the entry is new or already
            // existed.
            stat.count = val;
        }

        public override string ToString()
        {
            // The column order differs from the field order: sideObjectiveDone, written as 1 or 0,
            // comes before sideObjectiveTime. Each date is written in 24-hour yyyy-MM-dd HH:mm:ss
            // form inside single quotes, or as NULL when it has no value.
            return string.Format(
                "'{0}',{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", 
                    level,
                    difficulty,
                    dateTimeStart.HasValue ? "'" + dateTimeStart.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    dateTimeEnd.HasValue ? "'" + dateTimeEnd.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    stars.HasValue ? stars.Value.ToString() : "NULL",
                    score,
                    introSkipDateTime.HasValue ? "'" + introSkipDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    outroSkipDateTime.HasValue ? "'" + outroSkipDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    sideObjectiveDone ? 1 : 0,
                    sideObjectiveTime.HasValue ? "'" + sideObjectiveTime.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    mouse.HasValue ? "'" + mouse.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL",
                    "'Manual'");
        }
    }

    public class PlayStatistic
    {
        public readonly string statID = string.Empty; 

        public readonly string subID;
        
        public int count;

        public PlayStatistic(string statID, string subID = null)
        {
            this.statID = statID;
            this.subID = subID;
        }

        public static PlayStatistic operator ++(PlayStatistic playStatistic)
        {
            playStatistic.count++;

            return playStatistic;
        }

        public override string ToString()
        {
            // The output starts with a comma and ends with a closing parenthesis, so the caller
            // must supply the leading part of the tuple. For example, statID kills with no subID
            // and count 3 gives ,'kills','',3). A null or empty subID both print as ''.
            return string.Format(",'{0}',{1},{2})", statID, string.IsNullOrEmpty(subID) ? "''" : "'" + subID + "'", count);
        }
    }
}
