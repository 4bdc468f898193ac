// Stand-in for the game's server, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json;

namespace GameServer
{
    [JsonObject(IsReference = true)]
    public class Profile
    {
        /// <summary>RestoreFrom: the profile that held the social account this one signed in with (its progress is restored).</summary>
        public int Id, Power, Level, Wins, TournamentWins, SeedDefense, VoteLawPower, LawMode = -1, League = 1, LeagueWeek, RestoreFrom;
        public string Hash, DeviceToken, ProfileToken, Name = "", Country = "US", Gender = "m", Capital = "0";
        public string Progress, SocialNetwork, SocialId, PushToken, Status = "active";
        public bool Seeded;
        public DateTime? ShieldUntil;
        public MoonBase Base;
        public List<string> Boosts = new List<string>(), PrevReward = new List<string>();
        public Dictionary<string, Duel> Duels = new Dictionary<string, Duel>();
        public List<Offer> Offers = new List<Offer>();
    }

    /// <summary>An offer on sale to one player, in the shape of the game's ServerResponseOffers.Offer; a bought set leaves it.</summary>
    public class Offer
    {
        public int id, crystals, product_id, popup_delay = 300, discount;
        public string title, description, date_end, payment_type;
        public List<OfferSet> sets;
    }

    public class OfferSet { public int id, weight = 1; public List<Good> goods; }

    public class Good { public int card_id, amount; public string type; }

    public class MoonBase { public int Level; public DateTime? UpgradingUntil; }

    public class Duel { public string Status; public DateTime FoughtAt; public int TapAttack, TapDefense; }

    public class Battle
    {
        public int Id, TapAttack, TapDefense, Power, Crystals;
        public Profile Attacker, Defender;
        public bool IsDuel, AttackerDone, DefenderDone, TakenByAttacker, TakenByDefender;
        /// <summary>null while in progress, then "attacker", "defender" (who won) or "canceled".</summary>
        public string Result;
        public DateTime DefendUntil;
        public List<string> UsedBoosts = new List<string>();
    }

    public class Council
    {
        public int Id = 2, PrevId = 1, RulerPower;
        /// <summary>Bonus: the text of the law in force when the votes were counted.</summary>
        public string Ruler, Bonus;
        public bool Voting;
        public DateTime VoteDate;
        /// <summary>When the vote is counted before its day ends (--end-voting-after).</summary>
        public DateTime? CountAt;
        public List<string> Candidates = new List<string>();
        public Dictionary<int, string> Votes = new Dictionary<int, string>();
        /// <summary>Laws: the one in force today, the one voted on for tomorrow, the past ones (newest first).</summary>
        public Law Current, Next;
        public readonly List<Law> History = new List<Law>();
    }

    /// <summary>A law: its bonus (the game's LawBonusType), the version that passed (0 light, 1 greedy) with its power, its day.</summary>
    public class Law { public int Id, Bonus, Mode, Power; public DateTime Date; }

    /// <summary>
    /// The game's server on 127.0.0.1: answers the paths ServerApi calls (under /v1/) and
    /// /v1/math.zip, in the shapes of the game's ServerResponse* classes, with its state in memory and in StateFile.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Server
    {
        /// <summary>The password RemoteParametersOverride opens math.zip with.</summary>
        public const string MathPassword = "ZIP_PASSWORD_PLACEHOLDER";
        public const string InProgress = "in_progress";

        public Func<DateTime> Clock = () => DateTime.UtcNow;
        /// <summary>The tables zipped into math.zip: GAME_MATH_DIR, or math/ beside this assembly.</summary>
        public string MathDir = Environment.GetEnvironmentVariable("GAME_MATH_DIR")
            ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location) ?? ".", "math");
        /// <summary>settings.version_android: a bundle version below it is asked to update.</summary>
        public int MinVersion;
        public int AttackPrice = 10, MaxAttacks = 3, InfoInterval = 30, TapInterval = 2, TapPeriod = 10;
        public int MoonMinLevel = 1, MoonLamps = 50, MoonBuildSeconds = 60, ReignDays = 3;
        /// <summary>The file the state (the members marked JsonProperty) is read from by Options and written to after each change.</summary>
        public string StateFile;

        [JsonProperty] public readonly List<Profile> Profiles = new List<Profile>();
        [JsonProperty] public readonly List<Battle> Battles = new List<Battle>();
        [JsonProperty] public readonly Council Council = new Council();
        /// <summary>Every request as "METHOD /path", and the forms of logs, bug tickets, purchases and offer buys.</summary>
        public readonly List<string> Requests = new List<string>();
        public readonly List<Dictionary<string, string>> Logs = new List<Dictionary<string, string>>(),
            Tickets = new List<Dictionary<string, string>>(), Purchases = new List<Dictionary<string, string>>();
        [JsonProperty] public readonly List<Dictionary<string, string>> OfferBuys = new List<Dictionary<string, string>>();
        public readonly object Lock = new object();

        private static readonly (string name, string country, string gender, int power, int level, int defense)[] Seeds =
        {
            ("Alex", "US", "m", 120, 3, 18), ("Maria", "ES", "f", 95, 2, 14), ("Chen", "CN", "m", 150, 4, 22),
            ("Hans", "DE", "m", 80, 2, 12), ("Sophie", "FR", "f", 70, 1, 10), ("Ivan", "RU", "m", 110, 3, 16),
            ("Yuki", "JP", "f", 60, 1, 9), ("Lucas", "BR", "m", 90, 2, 13), ("Priya", "IN", "f", 100, 3, 15),
            ("Emma", "GB", "f", 75, 2, 11), ("Olga", "RU", "f", 65, 1, 10), ("John", "US", "m", 55, 1, 8)
        };

        private static readonly (string boost, int crystals)[] Shop = { ("x2", 20), ("a5", 30), ("b50", 40) };
        private static readonly string[] Reward = { "x2", "a5" };

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private TcpListener _listener;
        private CancellationTokenSource _cts;

        public Server()
        {
            foreach (var s in Seeds)
            {
                var p = NewProfile();
                p.Seeded = true;
                p.Name = s.name; p.Country = s.country; p.Gender = s.gender;
                p.Power = s.power; p.Level = s.level; p.SeedDefense = s.defense;
                p.Capital = (BigInteger.Pow(10, 6 + s.level) * s.power).ToString();
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// The server program's switches: `--port N` (returned), `--min-version N`, `--math-dir DIR`, `--state FILE` (read back now),
        /// `--voting` (the vote opens now), `--end-voting-after SECONDS` (the vote is counted that long on by this server's clock).
        /// </summary>
        public int Options(params string[] args)
        {
            var port = 0;
            var voting = false;
            var endAfter = -1;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--min-version": MinVersion = int.Parse(args[++i]); break;
                    case "--math-dir": MathDir = args[++i]; break;
                    case "--state": StateFile = args[++i]; break;
                    case "--voting": voting = true; break;
                    case "--end-voting-after": endAfter = int.Parse(args[++i]); break;
                }
            }

            lock (Lock)
            {
                if (File.Exists(StateFile))
                {
                    Profiles.Clear();
                    JsonConvert.PopulateObject(File.ReadAllText(StateFile), this);
                }
                if (voting) StartVoting();
                if (endAfter >= 0) Council.CountAt = Now.AddSeconds(endAfter);
            }
            return port;
        }

        /// <summary>The clock's reading kept in the state: a clock read back behind it goes on from it, so it never runs back.</summary>
        [JsonProperty]
        private DateTime Time
        {
            get => Now;
            set
            {
                var ahead = value - Now;
                var clock = Clock;
                if (ahead > TimeSpan.Zero) Clock = () => clock() + ahead;
            }
        }

        /// <summary>Writes the state to StateFile through a file beside it, so a stop midway leaves the last whole one.</summary>
        private void Save()
        {
            if (StateFile == null) return;
            File.WriteAllText(StateFile + ".new", JsonConvert.SerializeObject(this));
            File.Move(StateFile + ".new", StateFile, true);
        }

        /// <summary>Listens on 127.0.0.1 (port 0: a free one) and returns the bound port.</summary>
        public int Start(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint) _listener.LocalEndpoint).Port;
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;
            Task.Run(async () =>
            {
                while (!ct.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(ct); }
                    catch { break; }
                    _ = Task.Run(() => Serve(client));
                }
            });
            return Port;
        }

        public void Stop()
        {
            _cts?.Cancel();
            _listener?.Stop();
            lock (Lock) Save();
        }

        private DateTime Now => Clock();

        private static string T(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        private static string Token(string kind, int id) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(kind + id))).ToLowerInvariant();

        private Profile NewProfile()
        {
            var id = Profiles.Count + 1;
            var p = new Profile { Id = id, Hash = Token("hash", id).Substring(0, 8), DeviceToken = Token("device", id), ProfileToken = Token("profile", id) };
            Profiles.Add(p);
            return p;
        }

        // ---- HTTP ----

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var s = client.GetStream();
                    s.ReadTimeout = 15000;
                    var buf = new MemoryStream();
                    var chunk = new byte[8192];
                    int headEnd;
                    while ((headEnd = IndexOf(buf.GetBuffer(), (int) buf.Length, "\r\n\r\n")) < 0)
                    {
                        var n = s.Read(chunk, 0, chunk.Length);
                        if (n <= 0) return;
                        buf.Write(chunk, 0, n);
                    }

                    var lines = Encoding.ASCII.GetString(buf.GetBuffer(), 0, headEnd).Split("\r\n");
                    var first = lines[0].Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var l in lines.Skip(1))
                    {
                        var i = l.IndexOf(':');
                        if (i > 0) headers[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
                    }

                    var length = headers.TryGetValue("Content-Length", out var cl) ? int.Parse(cl) : 0;
                    while (buf.Length < headEnd + 4 + length)
                    {
                        var n = s.Read(chunk, 0, chunk.Length);
                        if (n <= 0) break;
                        buf.Write(chunk, 0, n);
                    }

                    var body = new byte[Math.Min(length, (int) buf.Length - headEnd - 4)];
                    Array.Copy(buf.GetBuffer(), headEnd + 4, body, 0, body.Length);

                    var path = first[1];
                    if (path.StartsWith("http")) path = new Uri(path).AbsolutePath;
                    path = path.Split('?')[0];
                    string lastModified = null;
                    byte[] reply;
                    var type = "application/json";
                    var status = "200 OK";
                    if (path == "/v1/math.zip")
                    {
                        reply = MathZip(out lastModified);
                        type = "application/zip";
                        if (reply == null) { status = "404 Not Found"; reply = new byte[0]; }
                    }
                    else
                    {
                        headers.TryGetValue("Content-Type", out var ct);
                        string text;
                        lock (Lock)
                        {
                            text = Handle(first[0], path, headers, Form(ct, body));
                            Save();
                        }
                        reply = Encoding.UTF8.GetBytes(text);
                    }

                    var head = "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + reply.Length +
                               (lastModified != null ? "\r\nLast-Modified: " + lastModified : "") + "\r\nConnection: close\r\n\r\n";
                    var hb = Encoding.ASCII.GetBytes(head);
                    s.Write(hb, 0, hb.Length);
                    s.Write(reply, 0, reply.Length);
                    s.Flush();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e.Message);
                }
            }
        }

        private static int IndexOf(byte[] b, int len, string what)
        {
            for (var i = 0; i + what.Length <= len; i++)
            {
                var k = 0;
                while (k < what.Length && b[i + k] == what[k]) k++;
                if (k == what.Length) return i;
            }
            return -1;
        }

        private static string Un(string s)
        {
            try { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
            catch { return s; }
        }

        /// <summary>A form body: "k=v&amp;k=v" (the game escapes its values) or multipart/form-data.</summary>
        private static Dictionary<string, string> Form(string contentType, byte[] body)
        {
            var f = new Dictionary<string, string>();
            var text = Encoding.UTF8.GetString(body);
            if (contentType != null && contentType.StartsWith("multipart/form-data"))
            {
                var boundary = "--" + contentType.Split("boundary=")[1].Trim('"');
                foreach (var part in text.Split(boundary))
                {
                    var i = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var n = part.IndexOf("name=\"", StringComparison.Ordinal);
                    if (i < 0 || n < 0 || n > i) continue;
                    var name = part.Substring(n + 6, part.IndexOf('"', n + 6) - n - 6);
                    var value = part.Substring(i + 4);
                    f[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
                }
                return f;
            }

            foreach (var pair in text.Split('&'))
            {
                var i = pair.IndexOf('=');
                if (i > 0) f[Un(pair.Substring(0, i))] = Un(pair.Substring(i + 1));
            }
            return f;
        }

        private byte[] MathZip(out string lastModified)
        {
            lastModified = null;
            if (!Directory.Exists(MathDir)) return null;
            var files = Directory.GetFiles(MathDir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal).ToArray();
            var newest = files.Length == 0 ? new DateTime(2020, 1, 1) : files.Max(File.GetLastWriteTimeUtc);
            lastModified = newest.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.Password = MathPassword;
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                foreach (var file in files) zip.AddFile(file, "");
                zip.Save(ms);
                return ms.ToArray();
            }
        }

        // ---- API ----

        private string Ok(object data, Profile me = null) =>
            JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["success"] = true, ["dt"] = T(Now), ["status"] = me?.Status ?? "active", ["data"] = data
            }, Json);

        private string Fail(string code) =>
            JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["success"] = false, ["dt"] = T(Now), ["errors"] = new { codes = new[] { code } }
            }, Json);

        private static string Esc(string s) => Uri.EscapeDataString(s);

        private static int Int(Dictionary<string, string> f, string k) =>
            f.TryGetValue(k, out var v) && int.TryParse(v, out var i) ? i : 0;

        private static string Str(Dictionary<string, string> f, string k) => f.TryGetValue(k, out var v) ? v : null;

        private string Handle(string method, string path, Dictionary<string, string> headers, Dictionary<string, string> f)
        {
            Requests.Add(method + " " + path);
            Tick();
            headers.TryGetValue("X-Auth-Key", out var auth);
            headers.TryGetValue("X-Profile-Key", out var key);
            var me = auth == null ? null : Profiles.FirstOrDefault(p => !p.Seeded && p.DeviceToken == auth && (key == null || p.ProfileToken == key));
            var route = path.StartsWith("/v1/") ? path.Substring(4) : path.TrimStart('/');

            if (route == "device/sign-up") return SignUp(me, f);
            if (route == "device/ticket") { Tickets.Add(f); return Ok(new { }); }
            if (me == null) return route == "" ? Ok(new { }) : Fail("E401");

            if (route.StartsWith("council/country/"))
            {
                var iso = route.Substring(16);
                return Ok(new
                {
                    top = Named().Where(p => p.Country == iso).OrderByDescending(p => p.Power).ThenBy(p => p.Id).Take(50)
                        .Select(p => new { name = p.Name, country = p.Country, power = p.Power })
                }, me);
            }

            switch (route)
            {
                case "": return Ok(new { }, me);
                case "device/update":
                    me.PushToken = Str(f, "push_token") ?? me.PushToken;
                    return Ok(new { save = false, settings = new { version_ios = MinVersion, version_android = MinVersion } }, me);
                case "device/log": Logs.Add(f); return Ok(new { }, me);
                case "profile/progress": return Progress(me, f);
                case "profile/restore":
                    // The progress of the profile that held the social account signed in with, else the own; once taken, it is the own.
                    var from = me.RestoreFrom > 0 ? Profiles[me.RestoreFrom - 1] : me;
                    if (Str(f, "confirm") == "1") (me.Progress, me.Level, me.RestoreFrom) = (from.Progress, from.Level, 0);
                    return Ok(from.Progress == null || Str(f, "confirm") == "1" ? (object) new { } : new { progress = Esc(from.Progress) }, me);
                case "profile/summary": return Summary(me, f);
                case "profile/social-login":
                    me.SocialNetwork = Str(f, "social_network"); me.SocialId = Str(f, "social_id");
                    me.RestoreFrom = Profiles.FirstOrDefault(p => p != me && !p.Seeded && p.SocialNetwork == me.SocialNetwork && p.SocialId == me.SocialId)?.Id ?? 0;
                    return Ok(new { }, me);
                case "profile/social-logout": me.SocialNetwork = me.SocialId = null; return Ok(new { }, me);
                case "profile/purchase": Purchases.Add(f); return Ok(new { purchase_id = Purchases.Count }, me);
                case "profile/delete":
                    me.Progress = null; me.Power = me.Level = me.Wins = me.TournamentWins = 0; me.Capital = "0";
                    me.Base = null; me.Boosts.Clear(); me.Duels.Clear();
                    return Ok(new { }, me);
                case "offers/list":
                    return Ok(new Dictionary<string, object> { ["offers"] = me.Offers.Where(o => string.CompareOrdinal(o.date_end, T(Now)) > 0) }, me);
                case "offers/buy":
                    var offer = me.Offers.FirstOrDefault(o => o.id == Int(f, "offer_id"));
                    if (offer == null || offer.sets.RemoveAll(s => s.id == Int(f, "set_id")) == 0) return Fail("E404");
                    if (offer.sets.Count == 0) me.Offers.Remove(offer);
                    OfferBuys.Add(f);
                    return Ok(new { }, me);
                case "council/info": return CouncilInfo(me);
                case "council/vote":
                    var vote = Str(f, "iso");
                    if (!Council.Voting || !Council.Candidates.Contains(vote)) return Fail("E301");
                    Council.Votes[me.Id] = vote;
                    return Ok(new { }, me);
                case "council/law-vote": me.LawMode = Int(f, "mode"); return Ok(new { }, me);
                case "council/win":
                    return Ok(new { winner = new { iso = Council.Ruler, power = Council.RulerPower }, bonus = Council.Bonus }, me);
                case "stat/top-level":
                    return Ok(new
                    {
                        players = Named().OrderByDescending(p => p.Level).ThenByDescending(p => p.Power).ThenBy(p => p.Id).Take(50)
                            .Select(p => new { name = p.Name, country = p.Country, hash = p.Hash, power = p.Power, level = p.Level, moon_level = p.Base?.Level ?? 0 })
                    }, me);
                case "stat/top-power":
                    return Ok(new
                    {
                        players = Named().OrderByDescending(p => Big(p.Capital)).ThenBy(p => p.Id).Take(50)
                            .Select(p => new { name = p.Name, country = p.Country, power = p.Capital })
                    }, me);
                case "pvp/info":
                    return Ok(new
                    {
                        battles = Battles.Where(b => !b.IsDuel && (b.Attacker == me || b.Defender == me)).Select(b => BattleJson(b, me)),
                        shield_until = me.ShieldUntil > Now ? T(me.ShieldUntil.Value) : null,
                        attack_price = AttackPrice, info_interval = InfoInterval, max_attacks = MaxAttacks, recharge_time = 600,
                        tournament = Tournament(me)
                    }, me);
                case "pvp/rivals":
                    return Ok(new
                    {
                        power = me.Power,
                        rivals = Named().Where(p => p != me).OrderBy(p => Math.Abs(p.Power - me.Power)).ThenBy(p => p.Id).Take(5)
                            .Select(p => new { id = p.Id, name = p.Name, country = p.Country, power = p.Power, gender = p.Gender, hash = p.Hash, shield_until = p.ShieldUntil > Now ? T(p.ShieldUntil.Value) : null })
                    }, me);
                case "pvp/attack":
                case "pvp/duel":
                    var rival = Rival(Str(f, route == "pvp/duel" ? "hash" : "rival"));
                    if (rival == null || rival == me) return Fail("E404");
                    if (route == "pvp/attack" && rival.ShieldUntil > Now) return Fail("E203");
                    var nb = new Battle
                    {
                        Id = Battles.Count + 1, Attacker = me, Defender = rival, IsDuel = route == "pvp/duel",
                        Power = Math.Max(1, rival.Power / 10), Crystals = AttackPrice,
                        DefendUntil = Now.AddSeconds(rival.Seeded ? TapPeriod + 60 : 900)
                    };
                    Battles.Add(nb);
                    return Ok(new { battle_id = nb.Id, tap_interval = TapInterval, tap_period = TapPeriod, duel_id = nb.IsDuel ? nb.Id : 0 }, me);
            }

            var battle = Battles.FirstOrDefault(b => b.Id == Int(f, "battle_id") && (b.Attacker == me || b.Defender == me));
            switch (route)
            {
                case "pvp/defense":
                    if (battle == null || battle.Defender != me || battle.Result != null) return Fail("E404");
                    return Ok(new { tap_interval = TapInterval, tap_period = TapPeriod }, me);
                case "pvp/tap":
                    if (battle == null) return Fail("E404");
                    Tap(battle, me, Int(f, "taps"), Str(f, "final") == "1");
                    return Ok(new { battle = BattleJson(battle, me) }, me);
                case "pvp/damage":
                    if (battle == null || !battle.IsDuel) return Fail("E404");
                    return Damage(battle, me, f);
                case "pvp/take":
                    if (battle == null) return Fail("E404");
                    Take(battle, me);
                    return Ok(new { power = me.Power }, me);
                case "pvp/buy-boost":
                    var boost = Str(f, "boost");
                    if (Shop.All(s => s.boost != boost)) return Fail("E404");
                    me.Boosts.Add(boost);
                    return Ok(new { boosts = me.Boosts }, me);
                case "base/info": return Ok(Moon(me), me);
                case "base/create":
                    if (me.Base == null) me.Base = new MoonBase { UpgradingUntil = Now.AddSeconds(MoonBuildSeconds) };
                    return Ok(Moon(me), me);
            }
            return Fail("E404");
        }

        private IEnumerable<Profile> Named() => Profiles.Where(p => p.Name != "");

        private static BigInteger Big(string s) => BigInteger.TryParse(s, out var b) ? b : BigInteger.Zero;

        private Profile Rival(string s) =>
            s == null ? null : Profiles.FirstOrDefault(p => p.Hash == s) ?? Profiles.FirstOrDefault(p => p.Id.ToString() == s);

        /// <summary>Sign-up with known tokens gives that profile back (with its progress); without them makes one, with its offers.</summary>
        private string SignUp(Profile me, Dictionary<string, string> f)
        {
            if (me == null)
            {
                me = NewProfile();
                me.Offers = Offers();
            }
            if (!string.IsNullOrEmpty(Str(f, "name"))) me.Name = Str(f, "name");
            if (!string.IsNullOrEmpty(Str(f, "country"))) me.Country = Str(f, "country");
            var data = new Dictionary<string, object>
            {
                ["device_token"] = me.DeviceToken, ["profile_token"] = me.ProfileToken,
                ["settings"] = new { version_android = MinVersion.ToString(), version_ios = MinVersion.ToString() }
            };
            if (me.Progress != null) data["progress"] = Esc(me.Progress);
            return Ok(data, me);
        }

        /// <summary>
        /// Keeps the uploaded save and the figures sent with it; a save with fewer resurrections than
        /// the kept one is not taken unless forced, and the kept one is sent back to merge.
        /// </summary>
        private string Progress(Profile me, Dictionary<string, string> f)
        {
            var force = Str(f, "force") == "1";
            var data = new Dictionary<string, object> { ["merge"] = false, ["force"] = force };
            if (!force && me.Progress != null && Int(f, "level") < me.Level)
            {
                data["merge"] = true;
                data["progress"] = Esc(me.Progress);
            }
            else
            {
                me.Progress = Str(f, "progress") ?? me.Progress;
                if (!string.IsNullOrEmpty(Str(f, "name"))) me.Name = Str(f, "name");
                if (!string.IsNullOrEmpty(Str(f, "country"))) me.Country = Str(f, "country");
                if (f.ContainsKey("gender")) me.Gender = Str(f, "gender").StartsWith("M", StringComparison.OrdinalIgnoreCase) ? "m" : "f";
                if (f.ContainsKey("power")) me.Power = Int(f, "power");
                if (f.ContainsKey("level")) me.Level = Int(f, "level");
                if (f.ContainsKey("capital")) me.Capital = Str(f, "capital");
            }
            data["power"] = me.Power;
            data["vote_law_power"] = me.VoteLawPower;
            return Ok(data, me);
        }

        private object ProfileJson(Profile p) => new
        {
            total_power = p.Power + p.VoteLawPower, level = p.Level, base_level = p.Base?.Level ?? 0, wins_count = p.Wins, power = p.Power,
            name = p.Name, country = p.Country, hash = p.Hash, Nick = p.Name, gender = p.Gender,
            social_network = p.SocialNetwork, social_id = p.SocialId,
            shield_until = p.ShieldUntil > Now ? T(p.ShieldUntil.Value) : null
        };

        private class FriendsQuery { public string social_network; public string[] social_ids; }

        private string Summary(Profile me, Dictionary<string, string> f)
        {
            var hash = Str(f, "hash");
            if (hash != null)
            {
                var other = Profiles.FirstOrDefault(p => p.Hash == hash);
                return other == null ? Fail("E404") : Ok(new { profile = ProfileJson(other) }, me);
            }

            var query = Str(f, "friends") == null ? new FriendsQuery[0] : JsonConvert.DeserializeObject<FriendsQuery[]>(Str(f, "friends"));
            var friends = Profiles.Where(p => p != me && query.Any(q => q.social_network == p.SocialNetwork && q.social_ids != null && q.social_ids.Contains(p.SocialId)));
            return Ok(new { profile = ProfileJson(me), friends = friends.Select(ProfileJson) }, me);
        }

        /// <summary>A new player's offers, on sale for a week.</summary>
        private List<Offer> Offers()
        {
            var end = Now.Date.AddDays(7).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new List<Offer>
            {
                new Offer
                {
                    id = 1, crystals = 50, product_id = 1, title = "Offer1", description = "Offer1", date_end = end, discount = 50,
                    payment_type = "crystals",
                    sets = new List<OfferSet> { new OfferSet { id = 1, goods = new List<Good> { new Good { card_id = 1, amount = 1, type = "card" }, new Good { card_id = 2, amount = 1, type = "card" } } } }
                },
                new Offer
                {
                    id = 2, crystals = 0, product_id = 2, title = "Offer2", description = "Offer2", date_end = end, discount = 30,
                    payment_type = "money",
                    sets = new List<OfferSet> { new OfferSet { id = 2, goods = new List<Good> { new Good { card_id = 0, amount = 500, type = "crystals" } } } }
                }
            };
        }

        // ---- council ----

        private Dictionary<string, int> CountryPower() =>
            Named().GroupBy(p => p.Country).ToDictionary(g => g.Key, g => g.Sum(p => p.Power));

        /// <summary>Candidates with the power of their own players plus the votes given to them.</summary>
        private List<(string iso, int power, float factor)> VotingRows()
        {
            var cp = CountryPower();
            return Council.Candidates.Select(iso => (iso,
                    (cp.TryGetValue(iso, out var own) ? own : 0) +
                    Council.Votes.Where(v => v.Value == iso).Sum(v => Profiles[v.Key - 1].Country == iso ? 0 : Profiles[v.Key - 1].Power),
                    iso == Council.Ruler ? 0.8f : 1f))
                .OrderByDescending(r => r.Item2 * r.Item3).ToList();
        }

        /// <summary>Opens the vote: the five strongest countries are the candidates, until the end of the day.</summary>
        public void StartVoting()
        {
            lock (Lock)
            {
                Tick();
                BeginVote();
                Save();
            }
        }

        private void BeginVote()
        {
            Council.Candidates = CountryPower().OrderByDescending(c => c.Value).ThenBy(c => c.Key, StringComparer.Ordinal).Take(5).Select(c => c.Key).ToList();
            Council.Votes.Clear();
            Council.Voting = true;
            Council.VoteDate = Now.Date;
        }

        /// <summary>Counts the votes: the winner rules the next council; its players and voters get their power counted.</summary>
        private void CountVotes()
        {
            var winner = VotingRows().FirstOrDefault();
            if (winner.iso == null) winner = (Council.Ruler, Council.RulerPower, 1f);
            foreach (var p in Profiles.Where(p => !p.Seeded))
                p.VoteLawPower = p.Country == winner.iso || (Council.Votes.TryGetValue(p.Id, out var v) && v == winner.iso) ? p.Power : 0;
            Council.Ruler = winner.iso;
            Council.RulerPower = winner.power;
            Council.Bonus = Bonus(Council.Current);
            Council.PrevId = Council.Id++;
            Council.Voting = false;
            Council.CountAt = null;
            Council.VoteDate = Now.Date.AddDays(ReignDays);
        }

        private void PassLaw()
        {
            var (common, greedy) = LawPower();
            var l = Council.Next;
            l.Mode = greedy > common ? 1 : 0;
            l.Power = Math.Max(common, greedy);
            l.Date = Now.Date;
            Council.History.Insert(0, Council.Current);
            Council.Current = l;
            Council.Next = new Law { Id = l.Id + 1, Bonus = 20 + (l.Id + 2) % 4 };
            foreach (var p in Profiles) p.LawMode = -1;
        }

        /// <summary>Power behind the next law's light and greedy versions: a seeded share plus the players' law power.</summary>
        private (int common, int greedy) LawPower() =>
            (40 + Profiles.Where(p => p.LawMode == 0).Sum(p => p.VoteLawPower), 25 + Profiles.Where(p => p.LawMode == 1).Sum(p => p.VoteLawPower));

        private static readonly string[] LawNames = { "Revenue of all buildings", "Collection time of all buildings", "Fire chance", "Ability cooldown" };

        /// <summary>A law's bonus for the ruler's friends as the winner's panel shows it, e.g. "Revenue of all buildings +10%".</summary>
        private static string Bonus(Law l) =>
            LawNames[l.Bonus - 20] + " " + (Up(l.Bonus) > 0 ? "+" : "-") + (l.Mode == 0 ? 10 : 25) + "%";

        /// <summary>Revenue laws raise, the others (collection time, fire chance, cooldown) cut.</summary>
        private static int Up(int bonus) => bonus == 20 || bonus < 10 ? 1 : -1;

        /// <summary>A version's factors for the ruler's friends and the others.</summary>
        private static object LawJson(int id, int bonus, int mode, int power, DateTime? date)
        {
            var up = Up(bonus);
            return new
            {
                id, bonus_id = bonus, mode, power, factor_friends = 1 + up * (mode == 0 ? 0.1f : 0.25f), factor_enemies = mode == 0 ? 1f : 1 - up * 0.1f,
                date = date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>Moves the council, laws, battles and moon bases on with the clock.</summary>
        private void Tick()
        {
            if (Council.Next == null)
            {
                for (var i = 1; i <= 3; i++)
                    Council.History.Insert(0, new Law { Id = i, Bonus = 20 + (i + 1) % 4, Mode = (i + 1) % 2, Power = 100 * i, Date = Now.Date.AddDays(i - 3) });
                Council.Current = Council.History[0];
                Council.History.RemoveAt(0);
                Council.Next = new Law { Id = 4, Bonus = 21 };
            }
            else if (Now.Date > Council.Current.Date) PassLaw();
            if (Council.VoteDate == default)
            {
                var top = CountryPower().OrderByDescending(c => c.Value).ThenBy(c => c.Key, StringComparer.Ordinal).First();
                Council.Ruler = top.Key;
                Council.RulerPower = top.Value;
                Council.Bonus = Bonus(Council.Current);
                Council.VoteDate = Now.Date.AddDays(ReignDays);
            }
            if (!Council.Voting && Now >= Council.VoteDate) BeginVote();
            else if (Council.Voting && (Now >= Council.VoteDate.AddDays(1) || Now >= Council.CountAt)) CountVotes();

            foreach (var b in Battles.Where(b => b.Result == null && Now > b.DefendUntil))
            {
                if (b.AttackerDone) Resolve(b);
                else b.Result = "canceled";
            }

            foreach (var p in Profiles.Where(p => p.Base?.UpgradingUntil <= Now))
            {
                p.Base.Level++;
                p.Base.UpgradingUntil = null;
            }
        }

        private string CouncilInfo(Profile me)
        {
            var rows = Council.Voting ? VotingRows() : new List<(string iso, int power, float factor)>();
            var total = rows.Sum(r => r.power * r.factor);
            return Ok(new
            {
                id = Council.Id, prev_id = Council.PrevId,
                ruler = new { iso = Council.Ruler, power = Council.RulerPower },
                state = Council.Voting ? "voting" : "reign",
                rating = CountryPower().OrderByDescending(c => c.Value).ThenBy(c => c.Key, StringComparer.Ordinal).Select(c => new { iso = c.Key, power = c.Value }),
                voting = rows.Select(r => new { r.iso, r.power, percent = total > 0 ? (int) (r.power * r.factor * 100 / total) : 0, reduction_factor = r.factor }),
                vote_date = Council.VoteDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                laws = new
                {
                    history = Council.History.Select(l => LawJson(l.Id, l.Bonus, l.Mode, l.Power, l.Date)),
                    current = LawJson(Council.Current.Id, Council.Current.Bonus, Council.Current.Mode, Council.Current.Power, Council.Current.Date),
                    next = new
                    {
                        id = Council.Next.Id, law_id = Council.Next.Id, bonus_id = Council.Next.Bonus,
                        modes = new { common = LawJson(Council.Next.Id, Council.Next.Bonus, 0, LawPower().common, null), greedy = LawJson(Council.Next.Id, Council.Next.Bonus, 1, LawPower().greedy, null) }
                    }
                }
            }, me);
        }

        // ---- PvP and tournament ----

        /// <summary>A battle seen from one side; the status is that side's win or defeat.</summary>
        private object BattleJson(Battle b, Profile me)
        {
            var att = b.Attacker == me;
            var other = att ? b.Defender : b.Attacker;
            var status = b.Result == null ? InProgress : b.Result == "canceled" ? "canceled" : (b.Result == "attacker") == att ? "win" : "defeat";
            return new
            {
                id = b.Id, taken = b.Result == null ? (bool?) null : att ? b.TakenByAttacker : b.TakenByDefender, rival_country = other.Country, rival_name = other.Name,
                rival_power = other.Power, rival_hash = other.Hash, type = att ? "attack" : "defense", status,
                tap_attack = b.TapAttack, tap_defense = b.TapDefense, crystals = b.Crystals, power = b.Power, rival_id = other.Id,
                defend_until = T(b.DefendUntil), rival_gender = other.Gender,
                rival_shield_until = other.ShieldUntil > Now ? T(other.ShieldUntil.Value) : null
            };
        }

        /// <summary>Periodic sends add taps; the final one gives the total. An attack ends when both sides are done.</summary>
        private void Tap(Battle b, Profile me, int taps, bool final)
        {
            if (b.Result != null) return;
            if (b.Attacker == me)
            {
                b.TapAttack = final ? taps : b.TapAttack + taps;
                b.AttackerDone |= final;
            }
            else
            {
                b.TapDefense = final ? taps : b.TapDefense + taps;
                b.DefenderDone |= final;
            }
            if (b.AttackerDone && (b.DefenderDone || b.Defender.Seeded)) Resolve(b);
        }

        private void Resolve(Battle b)
        {
            if (b.Defender.Seeded) b.TapDefense = b.Defender.SeedDefense;
            var attackerWins = b.TapAttack > b.TapDefense;
            b.Result = attackerWins ? "attacker" : "defender";
            if (attackerWins)
            {
                b.Attacker.Wins++;
                b.Defender.ShieldUntil = Now.AddHours(4);
            }
        }

        /// <summary>The reward of a finished battle, once per side, in power (crystals are the game's part).</summary>
        private void Take(Battle b, Profile me)
        {
            var att = b.Attacker == me;
            if (b.Result == null || (att ? b.TakenByAttacker : b.TakenByDefender)) return;
            if (att) b.TakenByAttacker = true;
            else b.TakenByDefender = true;
            if (att && b.Result == "attacker") me.Power += b.Power;
            else if (!att && b.Result == "attacker") me.Power = Math.Max(0, me.Power - b.Power);
            else if (!att && b.Result == "canceled") me.Power += b.Power;
        }

        private string Damage(Battle b, Profile me, Dictionary<string, string> f)
        {
            var final = Str(f, "final") == "1";
            var boosts = (Str(f, "boosts") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var sent = new List<string>(b.UsedBoosts);
            foreach (var x in boosts)
            {
                if (final && sent.Remove(x)) continue;
                me.Boosts.Remove(x);
                b.UsedBoosts.Add(x);
            }

            var rival = b.Defender;
            var damage = rival.Seeded ? rival.SeedDefense : 10 + rival.Level * 2;
            var win = false;
            if (!final) b.TapAttack += Int(f, "taps");
            else if (b.Result == null)
            {
                b.TapAttack = Int(f, "taps");
                b.TapDefense = damage;
                win = b.TapAttack > damage;
                b.Result = win ? "attacker" : "defender";
                b.AttackerDone = true;
                if (win) me.TournamentWins++;
                me.Duels[rival.Hash] = new Duel { Status = win ? "win" : "defeat", FoughtAt = Now, TapAttack = b.TapAttack, TapDefense = damage };
            }
            return Ok(new
            {
                win, table = Table(me),
                response = new { damage = final ? damage : 0, delay = final ? 1 : 0, boosts = new string[0] }
            }, me);
        }

        private List<Profile> Ranked(Profile me) =>
            new[] { me }.Concat(Profiles.Where(p => p.Seeded).Take(5))
                .OrderByDescending(p => p == me ? me.TournamentWins : p.Duels.Count(d => d.Value.Status == "win"))
                .ThenByDescending(p => p.Power).ThenBy(p => p.Id).ToList();

        private IEnumerable<object> Table(Profile me) =>
            Ranked(me).Select(p =>
                {
                    me.Duels.TryGetValue(p.Hash, out var d);
                    return (object) new
                    {
                        hash = p.Hash, country = p.Country, gender = p.Gender, name = p.Name, power = p.Power,
                        wins = p == me ? me.TournamentWins : p.Duels.Count(x => x.Value.Status == "win"), you = p == me,
                        boosts = p == me ? me.Boosts.ToArray() : new string[0],
                        fought_at = d == null ? null : T(d.FoughtAt), status = d?.Status ?? "none",
                        tap_attack = d?.TapAttack ?? 0, tap_defense = d?.TapDefense ?? 0
                    };
                });

        /// <summary>A league lasts a week (its id); when a new one starts, a player in the first three rows moves a level up and gets the reward.</summary>
        private object Tournament(Profile me)
        {
            var start = Now.Date.AddDays(-(((int) Now.DayOfWeek + 6) % 7));
            var week = (int) (start - new DateTime(2000, 1, 3)).TotalDays / 7;
            if (me.LeagueWeek != week)
            {
                var passed = me.LeagueWeek != 0 && me.TournamentWins > 0 && Ranked(me).IndexOf(me) < 3;
                me.PrevReward = passed ? Reward.ToList() : new List<string>();
                if (passed) { me.League = Math.Min(5, me.League + 1); me.Boosts.AddRange(Reward); }
                me.LeagueWeek = week;
                me.TournamentWins = 0;
                me.Duels.Clear();
            }
            return new
            {
                id = week, level = me.League, last_level = 5, table = Table(me), boosts = me.Boosts,
                boosts_shop = Shop.Select(s => new { s.boost, s.crystals }),
                reward_boosts = Reward, prev_reward = me.PrevReward,
                start_time = T(start), end_time = T(start.AddDays(7))
            };
        }

        // ---- moon base ----

        private object Moon(Profile me)
        {
            var b = me.Base;
            return new Dictionary<string, object>
            {
                ["base"] = b == null ? null : new
                {
                    level = b.Level, power = 10 * b.Level, prod_percent = 100, prod_rate = 2 * b.Level, prod_period = 3600,
                    storage_power = 0, storage_size = 100 * (b.Level + 1),
                    upgrading_until = b.UpgradingUntil == null ? null : T(b.UpgradingUntil.Value),
                    upgrade_lamps = MoonLamps * (b.Level + 1), upgrade_time = 3600 * (b.Level + 1), upgrade_speedup_crystals = 10 * (b.Level + 1)
                },
                ["settings"] = new { min_level = MoonMinLevel, lamps = MoonLamps },
                ["took"] = 0,
                ["power"] = me.Power
            };
        }
    }
}
