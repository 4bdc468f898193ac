/*
 * JSON shape of the tournament info reply: the tournament's id, levels, time window, standings
 * table, the player's boosts, the boost shop and the reward lists. Each Player is one row of the
 * table, and the you flag marks the local player's row. EndTime, StartTime and FoughtAt read the
 * server's time strings as UTC and return local time, falling back to one day before now when a
 * string is missing.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SimpleJSON;

#pragma warning disable 0649

public class ServerResponseTournamentInfoRaw
{
    [UsedImplicitly]
    public bool success;

    [UsedImplicitly]
    public Data data;

    [UsedImplicitly]
    public Error errors;

    [UsedImplicitly]
    public class Data
    {
        public int last_level;
        
        /// <summary>
        /// The tournament tap reply reuses this same Player row type for its table.
        /// </summary>
        public Player[] table;

        public string[] boosts;
        
        public BoostShop[] boosts_shop;

        public string[] reward_boosts;

        public string[] prev_reward;

        public int level;

        public int id;

        public string end_time;

        public string start_time;

        public DateTime EndTime
        {
            get
            {
                if (String.IsNullOrEmpty(end_time))
                {
                    // A missing end_time and a missing start_time both yield one day before now,
                    // so start and end coincide when both are absent.
                    return DateTime.Now - TimeSpan.FromDays(1);
                }

                // The string must match "yyyy-MM-dd HH:mm:ss" exactly; otherwise FormatException
                // is thrown.
                return DateTime.ParseExact(end_time, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }
        public DateTime StartTime
        {
            get
            {
                if (String.IsNullOrEmpty(start_time))
                {
                    return DateTime.Now - TimeSpan.FromDays(1);
                }

                return DateTime.ParseExact(start_time, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }
    }

    [UsedImplicitly]
    public class Player
    {
        public string hash;

        public string country;

        /// <summary>
        /// Gender comes from the PvP info reply's enum, not from an enum declared here.
        /// </summary>
        public ServerResponsePvpInfoRaw.Gender gender;

        public string name;

        public int power;

        public int wins;

        public bool you;

        public string[] boosts;

        public string fought_at;

        public Status status;

        public int tap_attack;

        public int tap_defense;

        public DateTime FoughtAt
        {
            get
            {
                if (String.IsNullOrEmpty(fought_at))
                {
                    // A missing fought_at uses the same one-day-back fallback as the other time
                    // fields.
                    return DateTime.Now - TimeSpan.FromDays(1);
                }

                return DateTime.ParseExact(fought_at, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }
    }

    public enum Status
    {
        none,
        win,
        defeat,
    }

    [UsedImplicitly]
    public class BoostShop
    {
        public string boost;
        public int crystals;
    }
}
