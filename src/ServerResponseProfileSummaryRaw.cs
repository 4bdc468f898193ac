/*
 * JSON shape of the profile summary reply: a success flag, the player's profile together with the
 * friends' profiles, and error data. Profile's ShieldUntil turns the server's shield string into a
 * DateTime.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

#pragma warning disable 0649

public class ServerResponseProfileSummaryRaw
{
    [UsedImplicitly]
    public bool success;

    [UsedImplicitly]
    public Data data;

    [UsedImplicitly]
    public Error errors;

    public enum Network
    {
        vk,
        fb
    }

    [UsedImplicitly]
    public class FriendsQuery
    {
        public string social_network;

        public string[] social_ids;
    }

    [UsedImplicitly]
    public enum Gender
    {
        m,
        f
    }

    [UsedImplicitly]
    public class Data
    {
        public Profile profile;

        public Profile[] friends;
    }

    [UsedImplicitly]
    public class Profile
    {
        public int total_power;

        public int level;

        public int base_level;

        public int wins_count;

        public int power;

        public string name;

        public string country;

        public string hash;

        public string Nick;

        public Gender gender;

        public Network social_network;

        public string social_id;

        public string shield_until;

        public DateTime ShieldUntil
        {
            get
            {
                // A missing shield time yields a local time one day in the past.
                if (String.IsNullOrEmpty(shield_until))
                {
                    return DateTime.Now - TimeSpan.FromDays(1);
                }

                // The string must match "yyyy-MM-dd HH:mm:ss" exactly; it is read as UTC and,
                // without AdjustToUniversal, returned as local time, so 12:00:00 on a UTC+3 device
                // reads 15:00. Any other format throws FormatException.
                return DateTime.ParseExact(shield_until, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.AssumeUniversal);
            }
        }
    }
}
