/*
 * Keeps the player's game state in a Data object and the device tokens in a Server object, stores
 * both as encrypted files under the persistent data path, and raises EventManager events when
 * money, crystals or abilities change. Load calls SetInitState to build defaults first, then reads
 * the server file and the game file. The loaded game state replaces those defaults only if it
 * deserializes and its Sig equals an MD5 of its re-serialized JSON plus ServerApi.Salt. A
 * non-forced Save waits 1.5 seconds in a coroutine, serializes on the main thread, then writes on
 * a background thread that first joins the previous saving thread. Revenue per click is grown
 * level by level from a stored value, and its upgrade cost is built recursively through a cache
 * held in Splash.RpcCostCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Security;
using System.Threading;

/// <summary>
/// Other code reaches the instance through Game.Storage; GetSaltHash and GetRevenuePerClickCost
/// read it that way instead of through this.
/// </summary>
public class Storage
{
    #region FIELDS

    /// <summary>
    /// Sizes the Achievements array that SetInitState creates.
    /// </summary>
    public const int AchievementsCount = 13;
    /// <summary>
    /// Static, so every instance shares it; RevenuePerClickCalc multiplies by it unless asked to
    /// ignore abilities, and the default of 1 leaves revenue unchanged.
    /// </summary>
    public static int RpcMidasMultiplier = 1;

    /// <summary>
    /// SetData and InternalLoad replace this whole object, while SetInitState and Resurrection
    /// reset its fields in place.
    /// </summary>
    private Data _data = new Data();
    /// <summary>
    /// Used only for the Server object; Data goes through CustomSerialization.Writer instead.
    /// </summary>
    private readonly JsonSerializerSettings _jsonSerializerSettings;
    private CommonInfo _defaults;
    /// <summary>
    /// Realtime stamp before which further crystal overflow reports are suppressed.
    /// </summary>
    private float _debugCryOverflowLogTimeout;
    /// <summary>
    /// Set while a delayed save is pending and cleared once its JSON has been captured; while set,
    /// non-forced Save calls return at once because the pending save will still pick up their
    /// changes.
    /// </summary>
    private bool _savingRoutineRunning;
    /// <summary>
    /// The most recently started writer thread; each new writer joins the one before it, so files
    /// are written in start order.
    /// </summary>
    private Thread _savingThread;
    private Coroutine _savingRoutine;
    /// <summary>
    /// Static, so it is shared by all instances; it serializes the temp-file write and copy inside
    /// InternalSave between the writer thread and a forced save.
    /// </summary>
    private static readonly object SaveFilesLock = new object();
    /// <summary>
    /// Subtracted from the stored balance by the Balance getter; null means nothing is reserved.
    /// </summary>
    private BigNumber.FastBigNumber _balanceReservation;
    private ChangeChecker<BigNumber.FastBigNumber> _rpcChecker = new ChangeChecker<BigNumber.FastBigNumber>();
    /// <summary>
    /// Filled by GenerateRPCCostCache with at most 999 costs keyed by tap level.
    /// </summary>
    private Dictionary<uint, BigNumber.FastBigNumber> _rpcCostCache = new Dictionary<uint, BigNumber.FastBigNumber>(20001);

    #endregion

    /// <summary>
    /// ServerData starts as an empty object, so a missing server file still leaves something to
    /// save. With these settings default and null values are skipped when writing, collections are
    /// replaced rather than merged when reading, and unknown JSON members are ignored.
    /// </summary>
    public Storage()
    {
        ServerData = new Server();
        _jsonSerializerSettings = new JsonSerializerSettings()
        {
            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
    }

    #region PERTY

    /// <summary>
    /// Null until SetInitState instantiates CommonInfo, and CalcRPC and GetRevenuePerClickCost read
    /// it, so they need SetInitState to have run.
    /// </summary>
    public CommonInfo Defaults
    {
        get { return _defaults; }
    }

    public DateTime LastTimestampBeforeGetFocus { get; set; }

    /// <summary>
    /// Returns the live object, so changes made through it neither save nor raise events.
    /// </summary>
    public Data SaveData
    {
        get { return _data; }
    }

    /// <summary>
    /// Installs an externally supplied state. It clamps crystals the same way InternalLoad does,
    /// saves through the delayed path, refreshes the views and shows building 0.
    /// ForceChangeBuilding covers the case where index 0 is already selected.
    /// </summary>
    public void SetData(Data data)
    {
        // Cleared because the signature is rebuilt on write; CheckLoadedJson likewise nulls Sig
        // before it serializes.
        data.Sig = null;
        if (data.Crystals > 4000000000)
            data.Crystals = 0;

        _data = data;
        // Non-forced, so it may merge with a pending save; that save captures _data when its delay
        // ends, which by then is the new object.
        Save();

        EventManager.OnCrystalsChanged();
        EventManager.OnMoneyChanged();
        EventManager.OnAbilityUpgraded();
        Game.Instance.BuildingUpgradeView.SetUpgradesCountMultiplierDropdown(Game.Instance.BuildingUpgradeView.UpgradeCountMultiplier);
        Game.Instance.PlayerUpgradesView.SetUpgradesCountMultiplierDropdown(Game.Instance.PlayerUpgradesView.UpgradeCountMultiplier);

        if (Game.Instance.CurrentBuildingIndex != 0)
            Game.Instance.CurrentBuildingIndex = 0;
        else
            Game.Instance.BuildingView.ForceChangeBuilding();
    }

    public Server ServerData { get; private set; }

    public uint Crystals
    {
        get { return _data.Crystals; }
        // Equal values are ignored. Values above 4,000,000,000 are rejected, the old count is kept
        // and no event is raised. Any other value is stored, saved and announced.
        set
        {
            if (_data.Crystals == value) return;
            if (value > 4000000000)
            {
                // Limits reports to one per second of real time: an overflow at 10.2 s sets the
                // timeout to 11.2 s, so a second overflow at 10.8 s only returns.
                if (Time.realtimeSinceStartup > _debugCryOverflowLogTimeout)
                {
                    _debugCryOverflowLogTimeout = Time.realtimeSinceStartup + 1.0f;
                    Logger.LogStackTrace();
                    Logger.Warn("[CRYSTALLS] Overflow; '{0}' -> '{1}'", _data.Crystals, value);
                    // The console's logs travel with the bug report sent by ServerApi.DebugLogBug.
                    var console = UnityEngine.Object.FindObjectOfType<DraggableConsoleController>();
                    var logs = console.GetAllLogs();
                    ServerApi.DebugLogBug($"!!! [CRYSTALLS] Overflow !!!", logs, true);
                }
                return;
            }

            _data.Crystals = value;
            OnCrystalsChanged();
        }
    }

    public BigNumber.FastBigNumber BalanceReservation
    {
        get { return _balanceReservation; }
        // Raises the money event on every assignment, even when the value is unchanged, because
        // the exposed Balance depends on it.
        set
        {
            _balanceReservation = value;
            EventManager.OnMoneyChanged();
        }
    }

    public BigNumber.FastBigNumber Balance
    {
        // The stored balance includes the reservation and the exposed one excludes it. With 100
        // stored and 30 reserved this returns 70; assigning 50 then stores 80.
        get { return BalanceReservation != null ? _data.Balance - BalanceReservation : _data.Balance; }
        set
        {
            if (_data.Balance == value) return;

            // A negative value is logged and reported and the stored balance is left as it was. If
            // passive revenue is running, CollectPassiveRevenue is invoked by name one second
            // later.
            if (value.IsNegative)
            {
                Logger.LogStackTrace();
                Logger.Info("<color=yellow>!!! NEGATIVE BALANCE New {0}; Old {1} !!!</color>", (value).MoneyFormat(true), _data.Balance.MoneyFormat(true));
                var console = UnityEngine.Object.FindObjectOfType<DraggableConsoleController>();
                var logs = console.GetAllLogs();
                ServerApi.DebugLogBug($"!!! NEGATIVE BALANCE !!!", logs, true);

                if (Game.Instance.PassiveRevenueRoutineRunning)
                    Game.Instance.Invoke("CollectPassiveRevenue", 1);
                return;
            }

            // The reservation is added back so that reading Balance returns the value that was
            // just assigned.
            if (BalanceReservation != null)
                _data.Balance = value + BalanceReservation;
            else
                _data.Balance = value;
            OnMoneyChanged();
        }
    }

    public BigNumber.FastBigNumber Capital
    {
        get { return _data.Capital; }
        // Unlike Balance, this does not save; it only triggers the Capital achievement update.
        set
        {
            if (_data.Capital == value) return;
            _data.Capital = value;
            EventManager.OnAchievementUpdate(Achievement.Type.Capital);
        }
    }

    public uint TapLevel
    {
        get { return _data.TapLevel; }
        // Only saves; revenue per click catches up lazily, because RevenuePerClickCalc runs
        // CalcRPC whenever LastTapUpgradeLevel differs from TapLevel.
        set
        {
            if (_data.TapLevel == value) return;
            _data.TapLevel = value;
            Save();
        }
    }

    /// <summary>
    /// Both dictionaries are live references into _data, keyed by ability slot 0 to 4 as seeded in
    /// SetInitState.
    /// </summary>
    public Dictionary<int, DateTime> SuperAbilityLastUsage
    {
        get { return _data.SuperAbilityLastUsage; }
    }

    public Dictionary<int, int> SuperAbilityLevel
    {
        get { return _data.SuperAbilityLevel; }
    }

    public DateTime LastFireman
    {
        // Latest end of fireman work across all buildings, using Fireman.Duration. It starts from
        // default(DateTime), which is returned when there are no buildings.
        get
        {
            var result = new DateTime();
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
            {
                var workEnd = Game.Instance.BuildingInfos[i].FiremanBeginWork + Fireman.Duration(Game.Instance.BuildingInfos[i]);
                if (workEnd > result)
                    result = workEnd;
            }
            return result;
        }
    }

    public DateTime LastFiremanForPassive
    {
        // Like LastFireman, but it uses each building's stored FiremanDuration and also the
        // planned work. The two plan lists are read pairwise by index, so FiremanDurationPlan
        // needs at least as many entries as FiremanBeginWorkPlan, and only the begin list is
        // null-checked.
        get
        {
            var result = new DateTime();
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
            {
                var building = Game.Instance.BuildingInfos[i];
                var workEnd = building.FiremanBeginWork + building.FiremanDuration;
                if (workEnd > result)
                    result = workEnd;

                if (building.FiremanBeginWorkPlan != null)
                {
                    for (int k = 0; k < building.FiremanBeginWorkPlan.Count; k++)
                    {
                        workEnd = building.FiremanBeginWorkPlan[k] + building.FiremanDurationPlan[k];
                        if (workEnd > result)
                            result = workEnd;
                    }
                }
            }
            return result;
        }
    }

    public BigNumber.FastBigNumber RevenuePerClick
    {
        get { return RevenuePerClickCalc(false); }
    }

    /// <summary>
    /// Brings the cached base value up to the current tap level, applies the Midas multiplier
    /// unless ignoreAbilities is set, then applies the tech card tap bonus.
    /// </summary>
    public BigNumber.FastBigNumber RevenuePerClickCalc(bool ignoreAbilities)
    {
        if (_data.LastTapUpgradeLevel != TapLevel)
            CalcRPC();
        
        var revenue = _data.LastTapUpgrade;
        if(!ignoreAbilities)
            revenue *= RpcMidasMultiplier;

        revenue = revenue.Multiply(TechCardManager.TapRevenueBonus);
        return revenue;
    }

    /// <summary>
    /// Advances LastTapUpgrade one level at a time by multiplying by RpcGrow, but never lets it
    /// fall below the level number. From 0 at level 0 with growth 1.1: level 1 gives 0, raised to
    /// 1; level 2 gives 1.1, raised to 2. If TapLevel is below the marker, the loop does nothing
    /// and only the marker moves.
    /// </summary>
    public void CalcRPC()
    {
        for (var i = _data.LastTapUpgradeLevel + 1; i <= TapLevel; i++)
        {
            _data.LastTapUpgrade = _data.LastTapUpgrade.Multiply(Defaults.RpcGrow);
            if (_data.LastTapUpgrade < i)
                _data.LastTapUpgrade = i;
        }

        _data.LastTapUpgradeLevel = TapLevel;
    }

    public BigNumber.FastBigNumber RevenuePerClickCost
    {
        get { return GetRevenuePerClickCost(TapLevel); }
    }

    /// <summary>
    /// Cost of level 1 or below is the default. Each higher level is the previous cost times
    /// RpcUpgradeCostGrow times TapCostBonus, plus the level. With a default of 10 and a factor of
    /// 1.5: level 2 costs 17 and level 3 costs 28.5. Recursion runs down to the nearest cached or
    /// base level.
    /// </summary>
    public BigNumber.FastBigNumber GetRevenuePerClickCost(uint level, bool recursion = false)
    {
        // A cached entry is returned as stored, so it keeps the TapCostBonus that applied when it
        // was computed.
        if (Splash.RpcCostCache != null && Splash.RpcCostCache.Length > level && Splash.RpcCostCache[level] != null)
            return Splash.RpcCostCache[level];

        BigNumber.FastBigNumber result;
        if (level <= 1)
        {
            result = Game.Storage.Defaults.DefaultRevenuePerClickUpgradeCost;
        }
        else
        {
            result = GetRevenuePerClickCost(level - 1, true);
            result = result.Multiply(Defaults.RpcUpgradeCostGrow * TechCardManager.TapCostBonus);
            result = result + level;
            // Only levels above 1 that fit the array are cached; levels 0 and 1 are recomputed
            // each time from the default.
            if (Splash.RpcCostCache != null && Splash.RpcCostCache.Length > level)
                Splash.RpcCostCache[level] = result;
        }
        return result;
    }

    public IEnumerator GenerateRPCCostCache()
    {
        if (_rpcCostCache.Count <= 0)
        {
            Logger.Info("Cache begin");
            var startTime = Time.realtimeSinceStartup;
            var asset = Resources.Load<TextAsset>("TapCostCache");
            var reader = new StringReader(asset.text);
            var i = 0u;
            var lastYieldTime = Time.realtimeSinceStartup;

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                i++;
                if (i <= TapLevel + 1) continue;
                if (i > TapLevel + 1000) break;
                _rpcCostCache.Add(i - 1, BigNumber.FastBigNumber.IDFromString(line));
                // Yields a frame whenever more than 0.15 s of real time has passed since the last
                // yield, which spreads parsing over several frames.
                if (Time.realtimeSinceStartup - lastYieldTime > 0.15f)
                {
                    lastYieldTime = Time.realtimeSinceStartup;
                    yield return null;
                }
            }
            Logger.Info("Cache End: " + (Time.realtimeSinceStartup - startTime));
        }
    }

    #endregion

    /// <summary>
    /// Virtual hooks that save before they notify listeners.
    /// </summary>
    protected virtual void OnMoneyChanged()
    {
        Save();
        EventManager.OnMoneyChanged();
    }

    protected virtual void OnCrystalsChanged()
    {
        Save();
        EventManager.OnCrystalsChanged();
    }

    #region METHODS

    /// <summary>
    /// Endpoints containing the dev server host get a different file name, so saves for the two
    /// servers never overwrite each other.
    /// </summary>
    public static string Path
    {
        get { return Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + (ServerApi.Endpoint.Contains("devserver.example") ? "tapincDEV.dat" : "tapinc6.dat"); }
    }

    public static string PathServer
    {
        get { return Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + (ServerApi.Endpoint.Contains("devserver.example") ? "tapincServDEV.dat" : "tapincServ.dat"); }
    }

    /// <summary>
    /// The order matters. Defaults come first, so a missing or rejected file leaves a fresh state
    /// and Defaults is ready for CalcRPC. OnMoneyChanged then saves and notifies.
    /// </summary>
    public void Load()
    {
        SetInitState();
        InternalLoadServerData();
        InternalLoad();
        OnMoneyChanged();
    }

    /// <summary>
    /// Does nothing while Game.Initializing. A forced save cancels the pending delayed save, waits
    /// for the writer thread, and then writes both files on the caller's thread. Clearing the flag
    /// lets the next non-forced Save schedule again. At most one delayed save is pending at a time.
    /// </summary>
    public void Save(bool force = false)
    {
        if (Game.Initializing) return;
        if (force)
        {
            if (_savingRoutine != null) CoroutineHelper.Instance.StopCoroutine(_savingRoutine);
            // The forced save is written after the one the background thread is writing.
            if (_savingThread != null) _savingThread.Join();
            InternalSaveServerData();
            InternalSave();
            _savingRoutineRunning = false;
        }
        else
        {
            if (_savingRoutineRunning) return;
            _savingRoutine = CoroutineHelper.Instance.StartCoroutine(SavingRoutine());
        }
    }

    /// <summary>
    /// The 1.5 s wait batches the changes made during it. If a forced save has cleared the flag in
    /// the meantime, the routine exits without writing.
    /// </summary>
    private IEnumerator SavingRoutine()
    {
        _savingRoutineRunning = true;
        yield return new WaitForSeconds(1.5f);
        if (_savingRoutineRunning == false)
            yield break;
        // The server file is written synchronously here, on the main thread.
        InternalSaveServerData();
        // The save is read here, on the main thread; the thread only writes it (the game changes the data meanwhile).
        var json = GetSavedJson();
        // A change made while the thread writes this json starts a save of its own, written after this one.
        _savingRoutineRunning = false;
        // The previous thread is captured before the field is replaced, so the new writer can join
        // it and the writes cannot land out of order.
        var previous = _savingThread;
        var thread = _savingThread = new Thread(o =>
        {
            if (previous != null) previous.Join();
            InternalSave((string)o, json);
        });
        thread.IsBackground = true;
        thread.Priority = System.Threading.ThreadPriority.BelowNormal;
        thread.Name = "__SavingRoutine__";
        // The save path is passed as the thread argument and arrives as o.
        thread.Start(Path);
    }

    /// <summary>
    /// Decrypts and parses the save. On a parse failure, a null result or a signature mismatch it
    /// returns and leaves the SetInitState defaults in place. Otherwise it creates any missing
    /// collections, clamps crystals, installs the data and refreshes buildings, views, sound and
    /// listeners.
    /// </summary>
    private void InternalLoad()
    {
        if (!File.Exists(Path)) return;

        var json = File.ReadAllBytes(Path).Decrypt();
        
        Data data = null;

        try
        {
            // Exceptions are logged and leave data null, so the null check below handles them.
            data = CustomSerialization.Writer.Read(json);
        }
        catch (Exception ex)
        {
            Debug.LogError("[SAVE] Exception catched during JSON reading!");
            Debug.LogException(ex);
        }

        if (data == null)
        {
            Debug.LogException(new JsonSerializationException("[SAVE] Can not deserialize"));
            ServerApi.DebugLog("[SAVE] Can not deserialize!");
            return;
        }

        string newJson;
        // On a mismatch it logs ten characters on each side of the first difference, capped at the
        // shorter string: a difference at index 25 shows [15; 35]. Both full JSON texts are then
        // sent with ServerApi.DebugLog.
        if (!CheckLoadedJson(data, out newJson))
        {
            Debug.LogException(new InvalidHashException("[SAVE] Save file signature is invalid!"));

            var diff = json.GetFirstDiffIndex(newJson);
            var diffAbsStart = Math.Max(0, diff - 10);
            var diffAbsEnd = Math.Min(Math.Min(newJson.Length, json.Length), diff + 10);
            Logger.Info("<color=green>Diff idx: {0}, [{1}; {2}]</color>", diff, diffAbsStart, diffAbsEnd);
            Logger.Info("<color=green>{0}</color>;  <color=blue>{1}</color>", json.Substring(diffAbsStart, diffAbsEnd - diffAbsStart), newJson.Substring(diffAbsStart, diffAbsEnd - diffAbsStart));
            
            var diffDebugStrBld = new StringBuilder(150);
            diffDebugStrBld.AppendLine("[SAVE] Save file signature is invalid!");
            diffDebugStrBld.AppendLine($"<color=green>Diff idx: {diff}, [{diffAbsStart}; {diffAbsEnd}]</color>");
            diffDebugStrBld.AppendLine($"<color=green>{json.Substring(diffAbsStart, diffAbsEnd - diffAbsStart)}</color>;  <color=blue>{newJson.Substring(diffAbsStart, diffAbsEnd - diffAbsStart)}</color>");
            diffDebugStrBld.AppendLine(">>>>>>>>>>>>>>>>> ORIG JSON <<<<<<<<<<<<<<<<<<<<<<<<<");
            diffDebugStrBld.AppendLine(json);
            diffDebugStrBld.AppendLine("<<<<<<<<<<<<<<<<< GEN JSON >>>>>>>>>>>>>>>>>>>>>>>>>");
            diffDebugStrBld.AppendLine(newJson);
            ServerApi.DebugLog(diffDebugStrBld.ToString());
            return;
        }

        if (data.LastTapUpgradeLevel == 0)
            CalcRPC();

        if (data.TuboBuildingUsageHistory == null)
            data.TuboBuildingUsageHistory = new List<DateTime>(10);

        if (data.LastRewardedBattleIds == null)
            data.LastRewardedBattleIds = new Dictionary<uint, ServerResponsePvpInfoRaw.BattleStatus>(5);

        if (data.LastShownBattleIds == null)
            data.LastShownBattleIds = new List<uint>(5);

        if (data.AvailableTechCards == null)
            data.AvailableTechCards = new Dictionary<string, byte>(0);

        if (data.SuperAbilityResetTime == null)
            data.SuperAbilityResetTime = new Dictionary<int, int>(5);

        // Same 4,000,000,000 ceiling as the Crystals setter, applied here by resetting to zero.
        if (data.Crystals > 4000000000)
            data.Crystals = 0;

        _data = data;
        // Game.Instance can be null when loading, and the building and view refresh is skipped
        // then.
        if (Game.Instance != null)
        {
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
                Game.Instance.BuildingInfos[i].RecalcRpcInit();
            Game.Instance.BuildingUpgradeView.SetUpgradesCountMultiplierDropdown(Game.Instance.BuildingUpgradeView.UpgradeCountMultiplier);
            Game.Instance.PlayerUpgradesView.SetUpgradesCountMultiplierDropdown(Game.Instance.PlayerUpgradesView.UpgradeCountMultiplier);
        }

        Game.UpdateSoundAndMusic();
        EventManager.OnCrystalsChanged();
        EventManager.OnMoneyChanged();
        EventManager.OnAbilityUpgraded();
    }

    /// <summary>
    /// Fails with an empty json when there is no Sig. Otherwise it nulls Sig, re-serializes with
    /// the file's own Version and compares the salted hash. The data's Sig stays null afterwards,
    /// and the regenerated json is returned for the diff log.
    /// </summary>
    public bool CheckLoadedJson(Data data, out string json)
    {
        if (data == null || string.IsNullOrEmpty(data.Sig))
        {
            json = string.Empty;
            return false;
        }

        var sig = data.Sig;
        data.Sig = null;
        json = CustomSerialization.Writer.Write(data, data.Version);

        var saltHash = GetSaltHash(json);

        return sig == saltHash;
    }

    /// <summary>
    /// Serializes with version 29 and hashes that text without Sig. It then drops the final brace
    /// and appends the Sig member: {"a":1} becomes {"a":1,"Sig":"&lt;hash&gt;"}. In token mode,
    /// escaped slashes are swapped for a fixed marker before hashing, the output keeps the marker,
    /// and the hash also covers ProfileToken.
    /// </summary>
    public string GetSavedJson(bool hashWithToken = false)
    {
        var json = CustomSerialization.Writer.Write(_data, 29);

        if (hashWithToken)
        {
            json = json.Replace("\\/", "TWSLAHES");
        }

        var saltHash = GetSaltHash(json, hashWithToken);

        // Заменить '}' на ',"Sig":"' + wTokenHash + '"}'
        json = json.Remove(json.LastIndexOf('}'), 1);
        json = json + ",\"Sig" + "\":\"" + saltHash + "\"}";
        return json;
    }

    /// <summary>
    /// MD5 of the UTF-8 bytes of json, the optional profile token and ServerApi.Salt, written as 32
    /// lowercase hex characters. Saves only verify while the salt is the same one used to write
    /// them.
    /// </summary>
    private static string GetSaltHash(string json, bool hashWithToken = false)
    {
        var hashMd5 = System.Security.Cryptography.MD5.Create();
        byte[] hash;
        if (hashWithToken)
        {
            var profileToken = Game.Storage.ServerData.ProfileToken;
            hash = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(json + profileToken + ServerApi.Salt));
        }
        else
        {
            hash = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(json + ServerApi.Salt));
        }
        var sBuilder = new StringBuilder(hash.Length * 2);
        for (int i = 0; i < hash.Length; i++)
            sBuilder.Append(hash[i].ToString("x2"));
        return sBuilder.ToString();
    }

    /// <summary>
    /// A null path falls back to Path, and a null json is generated now. The encrypted text goes to
    /// a side file that is then copied over the real one, so the save file is replaced only after a
    /// complete write.
    /// </summary>
    private void InternalSave(string path = null, string json = null)
    {
        if (path == null) path = Path;

        if (json == null) json = GetSavedJson();

        // A forced save may come while the background one writes the same files.
        lock (SaveFilesLock)
        {
            File.WriteAllBytes(path + "_", json.Encrypt());
            File.Copy(path + "_", path, true);
        }

        if (Thread.CurrentThread.Name == "__SavingRoutine__")
            Thread.CurrentThread.Interrupt();
    }

    /// <summary>
    /// If deserialization yields null, the existing ServerData is kept.
    /// </summary>
    private void InternalLoadServerData()
    {
        if (!File.Exists(PathServer)) return;

        var json = File.ReadAllBytes(PathServer).Decrypt();
        var serverData = JsonConvert.DeserializeObject<Server>(json, _jsonSerializerSettings);

        if (serverData == null)
        {
            Debug.LogException(new JsonSerializationException("Can not deserialize"));
            return;
        }

        ServerData = serverData;
    }

    private void InternalSaveServerData()
    {
        // Indented in the editor and compact elsewhere. It uses the same side-file-then-copy step
        // as InternalSave, but outside SaveFilesLock.
        var json = JsonConvert.SerializeObject(ServerData, Application.isEditor ? Formatting.Indented : Formatting.None, _jsonSerializerSettings);

        File.WriteAllBytes(PathServer + "_", json.Encrypt());
        File.Copy(PathServer + "_", PathServer, true);
    }

    /// <summary>
    /// Static, so no instance is needed. It rebuilds the constructor's settings so its output
    /// matches InternalSaveServerData, and writes the same file.
    /// </summary>
    public static void SaveServerDataFromMap(Server serverData)
    {
        var jsonSerializerSettings = new JsonSerializerSettings()
        {
            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        var json = JsonConvert.SerializeObject(serverData, Application.isEditor ? Formatting.Indented : Formatting.None, jsonSerializerSettings);

        File.WriteAllBytes(PathServer + "_", json.Encrypt());
        File.Copy(PathServer + "_", PathServer, true);
    }

    #endregion

    // ------------------------------------------------
    //                   params
    // ------------------------------------------------

    public void SetInitState()
    {
        // Instantiate makes a copy of the CommonInfo asset, so Init runs on that copy.
        _defaults = GameObject.Instantiate(Resources.Load<CommonInfo>("CommonInfo"));
        _defaults.Init();

        #region Data

        _data.IsMusicMuted = true;
        _data.RateShown = false;
        _data.SaveBuildings = false;
        _data.TapLevel = 1;
        _data.Balance = _defaults.InitBalance;
        _data.Capital = _defaults.InitBalance;
        _data.LastLeagueLevel = 0;
        _data.LastLeagueId = 0;
        _data.LastStatisticsCapital = 0;
        _data.LastStatisticsDailyRevenue = 0;
        _data.Crystals = (uint)_defaults.InitCrystalls;
        _data.TechPoints = 0;
        _data.Power = 0;
        _data.PowerLast = 0;

        _data.CouncilPrevPower = 0;
        _data.CouncilVoteFor = string.Empty;
        _data.BanType = ServerResponse.BanType.active;
        _data.FiremanWasHere = false;
        _data.LanguageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;

        // Marker 1 with the default revenue means CalcRPC starts growing from level 2.
        _data.LastTapUpgradeLevel = 1;
        _data.LastTapCostUpgrade = Defaults.DefaultRevenuePerClickUpgradeCost;
        _data.LastTapUpgrade = Defaults.DefaultRevenuePerClick;

        _data.Tasks.Clear();
        _data.Quests.Clear();

        _data.BossPassed = false;

        _data.LastResurrectionThreshold = null;

        _data.IsInvestorDisabled = false;
        _data.LastFireA = new DateTime();
        _data.LastFireB = new DateTime();
        _data.LastVisitDay = new DateTime();
        _data.CurrentRevenueDay = 0;
        _data.LastFireStartA = new DateTime();
        _data.LastFireStartB = new DateTime();
        _data.LastOfferwallCredits = 0;

        _data.LastWarPopup = new DateTime();
        _data.AttackCooldownEndAt = new DateTime();

        _data.GameStart = CoreExtensions.Now;
        _data.LastTimestamp = new DateTime();
        _data.ActiveGameDuration = 0.0f;

        CoreExtensions.SaveSessionBeginTime();

        if (Game.Instance != null)
        {
            Game.Instance.BuildingUpgradeView.UpgradeCountMultiplier = 1;
            Game.Instance.PlayerUpgradesView.UpgradeCountMultiplier = 1;
            Game.Instance.BuildingUpgradeView.SetUpgradesCountMultiplierDropdown(Game.Instance.BuildingUpgradeView.UpgradeCountMultiplier);
            Game.Instance.PlayerUpgradesView.SetUpgradesCountMultiplierDropdown(Game.Instance.PlayerUpgradesView.UpgradeCountMultiplier);
        }

        _data.AvailableTechCards = new Dictionary<string, byte>(0);

        TechCardManager.RefrashBonuses();

        _data.SuperAbilityLastUsage = new Dictionary<int, DateTime>(5);
        _data.SuperAbilityResetTime = new Dictionary<int, int>(5);
        _data.TuboBuildingUsageHistory = new List<DateTime>(10);

        _data.LastRewardedBattleIds = new Dictionary<uint, ServerResponsePvpInfoRaw.BattleStatus>(5);

        _data.LastShownBattleIds = new List<uint>(5);
        #endregion

        _data.SuperAbilityLevel = new Dictionary<int, int>(5);

        _data.Statistics = new Data.StatisticsState();
        _data.Statistics.GameRestartCount = 0;
        _data.Statistics.SuperAbilityUsageCount = new int[5];

        _data.Statistics.AchievementSuperAbilityUsageCount = new int[5];
        _data.Achievements = new int[AchievementsCount];

        _data.Tasks = new Dictionary<string, bool>(5);
        _data.Quests = new Dictionary<string, bool>(10);

        // Seeds ability slots 0 to 4: last use five hours ago, reset time 0 and level 0.
        for (int i = 0; i < 5; i++)
        {
            SuperAbilityLastUsage[i] = CoreExtensions.Now - TimeSpan.FromHours(5);
            _data.SuperAbilityResetTime[i] = 0;
            SuperAbilityLevel[i] = 0;
        }
    }

    /// <summary>
    /// Counts a restart. Unless SaveBuildings is set, it wipes money, tap progress, ability timers
    /// and building progress. The flag is one-shot and cleared either way. It ends by showing
    /// building 0 and writing both files at once.
    /// </summary>
    public void Resurrection()
    {
        _data.Statistics.GameRestartCount = _data.Statistics.GameRestartCount + 1;
        _data.Statistics.AchievementGameRestartCount = _data.Statistics.AchievementGameRestartCount + 1;

        if (!_data.SaveBuildings)
        {
            _data.Balance = 0;
            _data.Capital = 0;

            _data.LastStatisticsCapital = 0;
            _data.LastStatisticsDailyRevenue = 0;

            _data.TapLevel = 1;
            // With the marker and LastTapUpgrade both at 0, the next CalcRPC yields 1 at level 1
            // rather than DefaultRevenuePerClick.
            _data.LastTapUpgradeLevel = 0;

            _data.LastTapCostUpgrade = 0;
            _data.LastTapUpgrade = 0;

            _data.AdvRevenueX2End = new DateTime();

            for (int i = 0; i < 5; i++)
            {
                SuperAbilityLastUsage[i] = CoreExtensions.Now - TimeSpan.FromHours(50);
                _data.SuperAbilityResetTime[i] = 0;
            }

            _data.TuboBuildingUsageHistory = new List<DateTime>(10);

            // Replaced by an all-false array of the same length.
            _data.Player.RevenueUpgradeAllLevel = new bool[_data.Player.RevenueUpgradeAllLevel.Length];

            // Only fields of existing entries change, so the dictionary itself is not modified
            // while it is enumerated.
            foreach (var info in _data.BuildingStates)
            {
                _data.BuildingStates[info.Key].AutoCollect = false;

                _data.BuildingStates[info.Key].LastMafiaTargetBaseLevel = 0;
                _data.BuildingStates[info.Key].LastMafiaTarget = null;

                _data.BuildingStates[info.Key].BuildingLevel = 0;
                _data.BuildingStates[info.Key].BeginGenerating = new DateTime();

                _data.BuildingStates[info.Key].FiremanBeginWork = new DateTime();

                _data.BuildingStates[info.Key].RevenueUpgradeLevel = new bool[_data.BuildingStates[info.Key].RevenueUpgradeLevel.Length];
                _data.BuildingStates[info.Key].PriceUpgradeLevel = new bool[_data.BuildingStates[info.Key].PriceUpgradeLevel.Length];
            }

            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
                Game.Instance.BuildingInfos[i].RecalcRpcInit();
        }

        _data.SaveBuildings = false;

        EventManager.OnMoneyChanged();
        EventManager.OnAbilityUpgraded();
        EventManager.OnCheckTasks();

        if (Game.Instance.CurrentBuildingIndex != 0)
            Game.Instance.CurrentBuildingIndex = 0;
        else
            Game.Instance.BuildingView.ForceChangeBuilding();

        // Written directly instead of through Save, so there is neither the 1.5 s delay nor the
        // Game.Initializing check.
        InternalSaveServerData();
        InternalSave();
    }

    // ------------------------------------
    //              SERIALIZE
    // ------------------------------------

    public class Data
    {
        /// <summary>
        /// CheckLoadedJson re-serializes with this value; GetSavedJson always writes 29.
        /// </summary>
        public int Version;
        public ServerResponse.BanType BanType;
        
        public int CouncilId;
        public int CouncilPrevId;
        public int CouncilCountryPower;
        public string CouncilVoteFor;
        public string CouncilRuller;
        public int LastVoteLawId;
        public int LastLawVotingId;
        public int LastOpenedOfferId;

        public ServerResponseConcilLaw.Mode LastVoteLawMode;
        public uint CouncilPrevPower;
        public int LastLeagueId;
        public int LastLeagueLevel;
        public DateTime LastVisitDay;
        public int CurrentRevenueDay;
        public string PlayerName;
        public string CountryCode;

        public string LanguageCode;
        public PlayerGenderAndRace PlayerType;

        /// <summary>
        /// Stored including any BalanceReservation; the Balance property exposes it without the
        /// reservation.
        /// </summary>
        public BigNumber.FastBigNumber Balance;
        public BigNumber.FastBigNumber Capital;

        public BigNumber.FastBigNumber LastStatisticsCapital;
        public BigNumber.FastBigNumber LastStatisticsDailyRevenue;

        public DateTime LastStatisticsTime;
        public BigNumber.FastBigNumber LastResurrectionThreshold;
        public uint TechPoints;
        public uint TapLevel;
        public uint Crystals;
        public uint Power;
        public uint PowerLast;
        public bool RateShown;
        public bool SaveBuildings;
        public DateTime GameStart;
        public DateTime LastTimestamp;
        public float ActiveGameDuration;
        public bool FiremanWasHere;
        /// <summary>
        /// The level that LastTapUpgrade was computed for; CalcRPC advances from here.
        /// </summary>
        public uint LastTapUpgradeLevel;
        public DateTime AppPaused;
        public DateTime AttackCooldownEndAt;

        public DateTime LastFireA;
        public DateTime LastFireB;

        public DateTime LastFireStartA;
        public DateTime LastFireStartB;

        public uint LastOfferwallCredits;

        public string ShopCard1;
        public string ShopCard2;
        public string ShopCard3;
        public DateTime ShopCardsOfferEnd;

        public DateTime AdvRevenueX2End;
        public DateTime RevenueX2End24Hours;

        public int BuildingUpgradeCountMultiplier;
        public int PlayerUpgradeCountMultiplier;

        public Dictionary<uint, ServerResponsePvpInfoRaw.BattleStatus> LastRewardedBattleIds = new Dictionary<uint, ServerResponsePvpInfoRaw.BattleStatus>();
        public List<uint> LastShownBattleIds = new List<uint>();

        /// <summary>
        /// Revenue per click before the Midas multiplier and the tech card bonus.
        /// </summary>
        public BigNumber.FastBigNumber LastTapUpgrade = new BigNumber.FastBigNumber();
        public BigNumber.FastBigNumber LastTapCostUpgrade = new BigNumber.FastBigNumber();

        /// <summary>
        /// Has no initializer; InternalLoad and SetInitState fill it when null.
        /// </summary>
        public Dictionary<string, byte> AvailableTechCards;

        public PlayerState Player = new PlayerState();
        public Dictionary<string, BuildingState> BuildingStates = new Dictionary<string, BuildingState>();
        public StatisticsState Statistics = new StatisticsState();
        public int[] Achievements;
        public Dictionary<int, DateTime> SuperAbilityLastUsage;
        public Dictionary<int, int> SuperAbilityResetTime;
        public Dictionary<int, int> SuperAbilityLevel;
        public List<DateTime> TuboBuildingUsageHistory = new List<DateTime>();
        public Dictionary<string, bool> Tasks = new Dictionary<string, bool>();
        public Dictionary<string, bool> Quests = new Dictionary<string, bool>();

        public bool IsMusicMuted;
        public bool IsSoundMuted;
        
        public bool BossPassed;

        public bool IsNotifDisabled;
        public bool IsInvestorDisabled;

        /// <summary>
        /// Hex MD5 signature, present only in saved text; SetData and CheckLoadedJson null it in
        /// memory.
        /// </summary>
        public string Sig;

        public LawBonus CurrentLaw;

        public long TimeOffsetMin;

        public bool NotifCrystalsShown;
        public DateTime LastWarPopup;

        public class LawBonus
        {
            public LawBonus()
            {
            }

            public override string ToString()
            {
                // Formats as "BonusType, Value".
                return string.Format("{0}, {1}", BonusType, Value);
            }

            public LawBonusType BonusType;
            public float Value;
            public DateTime EndTime;
            public int id;
        }

        public class StatisticsState
        {
            public int TapCount;
            public int InvestorBonusCount;
            public int TutorialStep;
            public int GameRestartCount;
            public int[] SuperAbilityUsageCount;

            public int AchievementTapCount;
            public int AchievementInvestorBonusCount;
            public int AchievementGameRestartCount;
            public int AchievementAttacksCount;
            public int AchievementVotesCount;

            public bool TutorialPvpMap;
            public bool TutorialMoon;
            public int[] AchievementSuperAbilityUsageCount;
        }

        public class PlayerState
        {
            public bool[] RevenueUpgradeAllLevel;
        }

        public class BuildingState
        {
            public int BuildingLevel;
            public bool AutoCollect;
            public DateTime BeginGenerating;
            public DateTime FiremanBeginWork = new DateTime();
            /// <summary>
            /// Parallel to FiremanDurationPlan: entry k is a start time and its duration.
            /// </summary>
            public List<DateTime> FiremanBeginWorkPlan;
            public TimeSpan FiremanDuration = TimeSpan.Zero;
            public List<TimeSpan> FiremanDurationPlan;
            public int FiremanCrystals;
            public bool[] RevenueUpgradeLevel;
            public bool[] PriceUpgradeLevel;
            public BigNumber.FastBigNumber LastMafiaTarget;
            public int LastMafiaTargetBaseLevel;
        }

        public enum PlayerGenderAndRace
        {
            Man,
            Woman
        }
    }

    /// <summary>
    /// Serialized with Newtonsoft to its own file; GetSaltHash adds ProfileToken in token mode.
    /// </summary>
    public class Server
    {
        public string DeviceToken;
        public string PushToken;
        public string SocialToken;
        public string ProfileToken;
    }
}
