/*
 * JSON shape of the PvP info reply: the player's battles, the player's own shield end, the attack
 * price, limits and timers, plus embedded tournament data. Each Battle holds one fight against a
 * rival, with its type, status, tap counts, crystals and power. The ShieldUntil and DefendUntil
 * properties turn the server's time strings into local DateTime values, with a fallback when a
 * string is missing.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponsePvpInfoRaw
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
        public Battle[] battles;

        public string shield_until;

        public int attack_price;

        public int info_interval;

        public int max_attacks;

        public int recharge_time;

        /// <summary>
        /// Embeds the same Data type that the tournament info reply uses.
        /// </summary>
        public ServerResponseTournamentInfoRaw.Data tournament;

        public DateTime ShieldUntil
        {
            get
            {
                if (String.IsNullOrEmpty(shield_until))
                {
                    // A missing shield time gives a local time one day back.
                    return DateTime.Now - TimeSpan.FromDays(1);
                }
                // The time is read as UTC in exact "yyyy-MM-dd HH:mm:ss" form and returned as
                // local time, so 12:00:00 on a UTC+3 device yields 15:00; malformed text throws
                // FormatException.
                return DateTime.ParseExact(shield_until, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }
    }

    [UsedImplicitly]
    public enum BattleType
    {
        attack,
        defense
    }

    [UsedImplicitly]
    public enum BattleStatus
    {
        in_progress,
        win,
        defeat,
        canceled,
        overdue
    }

    [UsedImplicitly]
    public enum Gender
    {
        m,
        f
    }

    [UsedImplicitly]
    public class Battle
    {
        public int id;

        /// <summary>
        /// Nullable, so a reply that omits taken leaves it null rather than false.
        /// </summary>
        public bool? taken;

        public string rival_country;

        public string rival_name;

        public int rival_power;

        public string rival_hash;

        public BattleType type;

        public BattleStatus status;

        public int tap_attack;

        public int tap_defense;

        public int crystals;

        public int power;

        public int rival_id;

        /// <summary>
        /// Raw server time string; read it through DefendUntil.
        /// </summary>
        public string defend_until;

        public Gender rival_gender;

        public string rival_shield_until;

        public DateTime ShieldUntil
        {
            get
            {
                if (String.IsNullOrEmpty(rival_shield_until))
                {
                    // Uses the same one-day-back fallback as the player's own shield.
                    return DateTime.Now - TimeSpan.FromDays(1);
                }

                return DateTime.ParseExact(rival_shield_until, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }

        public DateTime DefendUntil
        {
            get
            {
                if (String.IsNullOrEmpty(defend_until))
                {
                    // Unlike the shield fallback, a missing defend_until gives the current local
                    // time, not a time one day back.
                    return DateTime.Now;
                }

                return DateTime.ParseExact(defend_until, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }

        /// <summary>
        /// Short form for logs, for example "Id: 7, attack, win"; the enums print by member name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}, {1}, {2}", id, type, status);
        }
    }
}
