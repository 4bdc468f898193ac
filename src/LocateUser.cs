/*
 * Resolves a two-letter country code and passes it to a stored callback. GetCountryCode starts
 * ByIp on the caller's MonoBehaviour. ByIp asks one web page for the external IP, then a
 * geolocation JSON service for that IP's country. Any error, three-second timeout or malformed
 * code falls back to BySystemLanguage, which maps the device language instead. Every path shown
 * reports true to the callback, the fallback included.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

public static class LocateUser
{
    /// <summary>
    /// Shared by all calls: a newer GetCountryCode replaces the callback that an earlier lookup
    /// will invoke.
    /// </summary>
    private static Action<bool,string> _onComplete;

    public static void GetCountryCode(MonoBehaviour src, Action<bool,string> onComplete)
    {
        _onComplete = onComplete;
        src.StartCoroutine(ByIp());
    }

    private class JsonAnswer
    {
        public string country_code;
        public string country_name;
    }

    private static IEnumerator ByIp()
    {
        var request =  new WWW("http://checkip.dyndns.org");
        // Timeout is counted down in frame time. Breaking out leaves isDone false, which the check
        // below treats as a failure.
        var timer = 3f;

        while (!request.isDone)
        {
            yield return null;
            timer -= Time.deltaTime;
            if (timer <= 0f) break;
        }
        if (!string.IsNullOrEmpty(request.error) || !request.isDone)
        {
            Logger.Error("<color=magenta>checkip.dyndns.org error: </color>" + request.error);
            BySystemLanguage();
            yield break;
        }
        string myExtIP = request.data;
        // Keeps the text starting two characters past the first colon and ending before the next
        // '<'.
        myExtIP = (myExtIP.Substring(myExtIP.IndexOf(":") + 2));
        myExtIP = (myExtIP.Substring(0, myExtIP.IndexOf("<")));
        Logger.Info("<color=magenta>Ext IP: {0}</color>", myExtIP);

        request = new WWW("http://freegeoip.net/json/" + myExtIP);
        timer = 3f;

        while (!request.isDone)
        {
            yield return null;
            timer -= Time.deltaTime;
            if (timer <= 0f) break;
        }
        if (!string.IsNullOrEmpty(request.error) || !request.isDone)
        {
            Logger.Info("<color=magenta>freegeoip.net error: {0}; {1}</color>", request.error, request.url);
            BySystemLanguage();
            yield break;
        }
        // Fields are filled by matching JSON key names; missing keys leave them null.
        var answer = JsonConvert.DeserializeObject<JsonAnswer>(request.text);
        Logger.Info("Country CODE {0}", answer.country_code);
        Logger.Info("Country name {0}", answer.country_name);
        // Only an exactly two-letter code is accepted, and it is uppercased. A null code or any
        // other length falls back to the language map.
        if (!string.IsNullOrEmpty(answer.country_code) && answer.country_code.Length == 2)
        {
            _onComplete.Invoke(true, answer.country_code.ToUpperInvariant());
        }
        else
        {
            BySystemLanguage();
        }
    }

    public static string BySystemLanguageVal()
    {
        // Rebuilt on every call. Several languages share a code, and Unknown doubles as the
        // default.
        var countryByLanguage = new System.Collections.Generic.Dictionary<SystemLanguage, string>
        {
            {SystemLanguage.Afrikaans, "ZA"},
            {SystemLanguage.Arabic, "SA"},
            {SystemLanguage.Basque, "US"},
            {SystemLanguage.Belarusian, "BY"},
            {SystemLanguage.Bulgarian, "BG"},
            {SystemLanguage.Catalan, "ES"},
            {SystemLanguage.Chinese, "CN"},
            {SystemLanguage.Czech, "CZ"},
            {SystemLanguage.Danish, "DK"},
            {SystemLanguage.Dutch, "BE"},
            {SystemLanguage.English, "US"},
            {SystemLanguage.Estonian, "EE"},
            {SystemLanguage.Faroese, "FU"},
            {SystemLanguage.Finnish, "FI"},
            {SystemLanguage.French, "FR"},
            {SystemLanguage.German, "DE"},
            {SystemLanguage.Greek, "GR"},
            {SystemLanguage.Hebrew, "IL"},
            {SystemLanguage.Hungarian, "HU"},
            {SystemLanguage.Icelandic, "IS"},
            {SystemLanguage.Indonesian, "ID"},
            {SystemLanguage.Italian, "IT"},
            {SystemLanguage.Japanese, "JP"},
            {SystemLanguage.Korean, "KR"},
            {SystemLanguage.Latvian, "LV"},
            {SystemLanguage.Lithuanian, "LT"},
            {SystemLanguage.Norwegian, "NO"},
            {SystemLanguage.Polish, "PL"},
            {SystemLanguage.Portuguese, "PT"},
            {SystemLanguage.Romanian, "RO"},
            {SystemLanguage.Russian, "RU"},
            {SystemLanguage.SerboCroatian, "SP"},
            {SystemLanguage.Slovak, "SK"},
            {SystemLanguage.Slovenian, "SI"},
            {SystemLanguage.Spanish, "ES"},
            {SystemLanguage.Swedish, "SE"},
            {SystemLanguage.Thai, "TH"},
            {SystemLanguage.Turkish, "TR"},
            {SystemLanguage.Ukrainian, "UA"},
            {SystemLanguage.Vietnamese, "VN"},
            {SystemLanguage.ChineseSimplified, "CN"},
            {SystemLanguage.ChineseTraditional, "CN"},
            {SystemLanguage.Unknown, "US"},
        };

        string code;
        // Any SystemLanguage value not listed gets Unknown's entry, US.
        return countryByLanguage.TryGetValue(Application.systemLanguage, out code) ? code : countryByLanguage[SystemLanguage.Unknown];
    }

    private static void BySystemLanguage()
    {
        var code = BySystemLanguageVal();
        // Skipped when no callback was ever stored; BySystemLanguageVal gives the value directly
        // without one.
        if(_onComplete != null)
            _onComplete.Invoke(true, code);
    }
}
