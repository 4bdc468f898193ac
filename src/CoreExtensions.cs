using System;
using System.Globalization;
using BigNumber;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game clock, the shared number constants and the small text and UI helpers the whole game uses.
/// </summary>
public static class CoreExtensions
{
    #region Clock

    // The device clock starts at the wall clock and runs with the engine's unscaled time, so frames move it
    // and runs repeat. It never runs back: when the engine's time starts over, it goes on from its last reading.
    // Like a real clock it moves on between two readings, by a tick when they fall in one frame.
    private static DateTime _deviceBase = DateTime.Now, _lastReading;
    private static float _engineBase, _engineLast;
    // Server time minus device time, measured at the first server reply of each session.
    private static TimeSpan _serverOffset;
    private static DateTime _sessionBegin = DeviceNow;
    private static TimeSpan _sessionPaused;
    private static DateTime _pausedAt;
    private static bool _paused;

    private static DateTime DeviceNow
    {
        get
        {
            var engineNow = Time.realtimeSinceStartup;
            if (engineNow < _engineLast)
            {
                _deviceBase += TimeSpan.FromSeconds(_engineLast - _engineBase);
                _engineBase = engineNow;
            }
            _engineLast = engineNow;
            var now = _deviceBase + TimeSpan.FromSeconds(engineNow - _engineBase);
            return _lastReading = now > _lastReading ? now : _lastReading.AddTicks(1);
        }
    }

    /// <summary>
    /// Invoked once the clock has been set by the server's time (the first reply after a start or a resume).
    /// </summary>
    public static Action TimeIsCorrected;

    /// <summary>True once the server's time has set the clock in this session.</summary>
    public static bool IsTimeSync { get; private set; }

    /// <summary>The game clock: local time, corrected by the server's time once known, plus the saved cheat offset.</summary>
    public static DateTime Now
    {
        get
        {
            var storage = StorageHolder.Storage;
            return storage == null ? UnbiasedNowServer : UnbiasedNowServer.AddMinutes(storage.SaveData.TimeOffsetMin);
        }
    }

    /// <summary>Local time on the server's clock (server times are parsed to local time too).</summary>
    public static DateTime UnbiasedNowServer
    {
        get { return DeviceNow + _serverOffset; }
    }

    /// <summary>
    /// The server's time from a reply. The first one in a session sets the clock and raises TimeIsCorrected;
    /// later ones leave the clock running on its own.
    /// </summary>
    public static void SetRemoteTime(DateTime serverTime)
    {
        if (IsTimeSync) return;
        _serverOffset = serverTime.ToUniversalTime() - DeviceNow.ToUniversalTime();
        IsTimeSync = true;
        var corrected = TimeIsCorrected;
        if (corrected != null) corrected();
    }

    /// <summary>A pause stops the session time; a resume waits for the server's time again.</summary>
    public static void Pause(bool paused)
    {
        if (paused && !_paused)
            _pausedAt = DeviceNow;
        if (!paused && _paused)
        {
            _sessionPaused += DeviceNow - _pausedAt;
            // The cheat panel's offset joins the saved one on activation.
            if (StorageHolder.Storage != null) StorageHolder.Storage.SaveData.TimeOffsetMin += Cheats.TimeOffsetMin;
            Cheats.TimeOffsetMin = 0;
        }
        if (!paused)
            IsTimeSync = false;
        _paused = paused;
    }

    public static void SaveSessionBeginTime()
    {
        _sessionBegin = _pausedAt = DeviceNow;
        _sessionPaused = TimeSpan.Zero;
    }

    /// <summary>Minutes played since the session began, pauses left out.</summary>
    public static float TotalSessionsDuration
    {
        get
        {
            var played = DeviceNow - _sessionBegin - _sessionPaused;
            if (_paused) played -= DeviceNow - _pausedAt;
            return (float) played.TotalMinutes;
        }
    }

    #endregion

    #region Numbers and text

    public static readonly FastBigNumber Num0 = 0;
    public static readonly FastBigNumber Num400 = 400;
    public static readonly FastBigNumber Num500 = 500;
    public static readonly FastBigNumber Num900 = 900;
    public static readonly FastBigNumber Num1000 = 1000;
    public static readonly FastBigNumber Num1M = 1000000;
    public static readonly FastBigNumber Num5M = 5000000;

    /// <summary>
    /// Short money text in AproxBigInt's style: "$999" below a thousand, then two decimals and a suffix
    /// ("$1.23K", "$4.56M", ... "Q", then "aa", "ab"...). appendSign puts the "$" in front.
    /// </summary>
    public static string MoneyFormat(this FastBigNumber value, bool appendSign = true)
    {
        var rest = value.IsNegative ? -value : value;
        var scaled = rest;
        ushort order = 0;
        while (rest >= Num1000)
        {
            scaled = rest;
            rest /= Num1000;
            order++;
        }
        // scaled is the value in units of order - 1, below a million.
        float mantissa = order == 0 ? FastBigNumber.ToInt32(rest) : FastBigNumber.ToInt32(scaled) / 1000f;
        return new AproxBigInt(value.IsNegative ? -mantissa : mantissa, order).ToMoneyString(appendSign);
    }

    /// <summary>Counts (crystals, power) in the money style, without the "$" unless asked.</summary>
    public static string MoneyFormat(this uint value, bool appendSign = false)
    {
        return new FastBigNumber(value).MoneyFormat(appendSign);
    }

    /// <summary>A law's factor as a change in percent: 1.2 gives "+20%", 0.8 gives "-20%".</summary>
    public static string ToPercent(this float factor)
    {
        var percent = Mathf.RoundToInt((factor - 1f) * 100f);
        return (percent > 0 ? "+" : string.Empty) + percent + "%";
    }

    /// <summary>"hh:mm:ss", hours counted past a day; a negative span shows as zero.</summary>
    public static string ToProgressTime(this TimeSpan span)
    {
        if (span < TimeSpan.Zero) span = TimeSpan.Zero;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int) span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>"mm:ss", minutes counted past an hour; a negative span shows as zero.</summary>
    public static string ToShortProgressTime(this TimeSpan span)
    {
        if (span < TimeSpan.Zero) span = TimeSpan.Zero;
        return string.Format("{0:D2}:{1:D2}", (int) span.TotalMinutes, span.Seconds);
    }

    /// <summary>Seconds as "1h 30m", "2m 5s", "45s" (zero parts left out).</summary>
    public static string SecondsToShortTime(this int seconds)
    {
        var span = TimeSpan.FromSeconds(seconds);
        var text = string.Empty;
        if ((int) span.TotalHours > 0) text += (int) span.TotalHours + "h ";
        if (span.Minutes > 0) text += span.Minutes + "m ";
        if (span.Seconds > 0 || text.Length == 0) text += span.Seconds + "s";
        return text.TrimEnd();
    }

    // Dates and spans are kept as their tick counts (dates on the local clock): exact both ways, and no JSON
    // reader takes the text for a date.
    public static string Serialize(this DateTime date)
    {
        return date.Ticks.ToString(CultureInfo.InvariantCulture);
    }

    public static DateTime Deserialize(this string text)
    {
        return new DateTime(long.Parse(text, CultureInfo.InvariantCulture), DateTimeKind.Local);
    }

    public static string Serialize(this TimeSpan span)
    {
        return span.Ticks.ToString(CultureInfo.InvariantCulture);
    }

    public static TimeSpan DeserializeTimespan(string text)
    {
        return TimeSpan.FromTicks(long.Parse(text, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// A price from the balance tables: a whole number or a decimal with an exponent, with '.' or ','
    /// ("1500", "2.5E+12", "1,5e9"); digits below one are dropped.
    /// </summary>
    public static FastBigNumber ParseBigFloat(this string text)
    {
        var number = text.Trim().Replace(',', '.');
        var exponent = 0;
        var exponentAt = number.IndexOfAny(new[] {'e', 'E'});
        if (exponentAt >= 0)
        {
            exponent = int.Parse(number.Substring(exponentAt + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            number = number.Substring(0, exponentAt);
        }
        var dot = number.IndexOf('.');
        if (dot >= 0)
        {
            exponent -= number.Length - dot - 1;
            number = number.Remove(dot, 1);
        }
        var value = new FastBigNumber(number);
        for (; exponent > 0; exponent--) value *= 10;
        for (; exponent < 0; exponent++) value /= 10;
        return value;
    }

    /// <summary>The first index where the texts differ, the shorter length if one starts the other, -1 if equal.</summary>
    public static int GetFirstDiffIndex(this string a, string b)
    {
        var length = Math.Min(a.Length, b.Length);
        for (var i = 0; i < length; i++)
            if (a[i] != b[i]) return i;
        return a.Length == b.Length ? -1 : length;
    }

    /// <summary>"#RRGGBBAA", as rich text's color tag takes it.</summary>
    public static string ToHex(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
    }

    private static int ToByte(float channel)
    {
        return Mathf.Clamp(Mathf.RoundToInt(channel * 255f), 0, 255);
    }

    public static bool ContainsExt(this string[] array, string value)
    {
        return Array.IndexOf(array, value) >= 0;
    }

    #endregion

    #region UI

    /// <summary>An endless turn (clockwise), turns per duration seconds; DOKill on the rect stops it.</summary>
    public static Tweener Spin(this RectTransform rect, float turns = 1, float duration = 2f)
    {
        rect.localEulerAngles = Vector3.zero;
        return rect.DOLocalRotate(new Vector3(0, 0, -360f * turns), duration, RotateMode.FastBeyond360)
            .SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetTextIfChanged(this Text text, string value)
    {
        if (text.text != value) text.text = value;
    }

    public static Tweener DOMoveAnchoredX(this RectTransform rect, float x, float duration)
    {
        return rect.DOAnchorPosX(x, duration);
    }

    public static Tweener DOMoveAnchoredY(this RectTransform rect, float y, float duration)
    {
        return rect.DOAnchorPosY(y, duration);
    }

    /// <summary>
    /// Lifts the rect out of its place onto newParent (the root when none), on top, keeping its place in the
    /// old parent with an empty placeholder of its size. RectMeta.Restore puts it back.
    /// </summary>
    public static RectMeta Pop(this RectTransform rect, RectTransform newParent = null)
    {
        var meta = new RectMeta
        {
            Parent = rect.parent as RectTransform,
            Self = rect,
            SiblingIndex = rect.GetSiblingIndex(),
            Placeholder = (RectTransform) new GameObject(rect.name + " (placeholder)", typeof(RectTransform)).transform
        };
        meta.Placeholder.SetParent(meta.Parent, false);
        meta.Placeholder.SetSiblingIndex(meta.SiblingIndex);
        meta.Placeholder.sizeDelta = rect.sizeDelta;
        rect.SetParent(newParent != null ? newParent : rect.root, true);
        rect.SetAsLastSibling();
        return meta;
    }

    /// <summary>The first descendant with that name, depth first, or null.</summary>
    public static Transform FindRecursive(this Transform transform, string name)
    {
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child.name == name) return child;
            var found = child.FindRecursive(name);
            if (found != null) return found;
        }
        return null;
    }

    #endregion
}
