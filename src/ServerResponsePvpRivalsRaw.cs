/*
 * JSON shape of the PvP rivals reply: the player's power and a list of rivals with id, name,
 * country, power and gender.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SimpleJSON;

#pragma warning disable 0649

public class ServerResponsePvpRivalsRaw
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
        public int power;

        public Rival[] rivals;
    }

    [UsedImplicitly]
    public enum Gender
    {
        m,
        f
    }

    [UsedImplicitly]
    public class Rival
    {
        public int id;

        /// <summary>
        /// ShieldUntil and Hash are skipped by both Unity and Newtonsoft serialization, so they
        /// keep default values until game code sets them.
        /// </summary>
        [NonSerialized, JsonIgnore]
        public DateTime ShieldUntil;

        [NonSerialized, JsonIgnore]
        public string Hash;

        public string name;

        public string country;

        public int power;

        public Gender gender;
    }
}
