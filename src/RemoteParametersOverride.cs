/*
 * Keeps the game's tunable balance values as one singleton that can be filled from JSON files in
 * persistentDataPath. DownloadParameters runs the Download coroutine, which fetches a zip, unpacks
 * it over persistentDataPath and stores the server's Last-Modified time in math.zipt.
 * LoadParametersIfExist then reads params.json, plus cards.json when present, into a fresh
 * instance and sets Active. If that read fails, the bundled copies from Resources/json are written
 * back and the load is retried once. SaveParameters, in the editor only, copies current defaults
 * into the singleton and writes "export" JSON files plus copies of several Resources text assets.
 */
#define USE_LOGS

using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Newtonsoft.Json;
using UnityEngine;

    public class RemoteParametersOverride
    {
        /// <summary>
        /// Created lazily by Instance and replaced as a whole by a successful
        /// LoadParametersIfExist.
        /// </summary>
        private static RemoteParametersOverride _instance;
        /// <summary>
        /// Read through on every access, so it always reflects the current Game.Storage.Defaults
        /// object.
        /// </summary>
        private static CommonInfo Defaults { get { return Game.Storage.Defaults; } }
        /// <summary>
        /// Static retry budget for LoadParametersIfExist. Nothing here resets it, so the
        /// restore-and-retry path can run at most once per process.
        /// </summary>
        private static int _attempts = 1;
        /// <summary>
        /// Set false at the start of every load and true only after both JSON reads succeed.
        /// </summary>
        public static bool Active { get; private set; }

        public static RemoteParametersOverride Instance
        {
            get
            {
                // With no successful load, the first access creates an instance whose values are
                // all the type defaults (zeros and nulls). Active tells the two cases apart.
                if (_instance == null)
                {
                    _instance = new RemoteParametersOverride();
                }
                return _instance;
            }
        }
        
        /*
         * CommonInfo
         */
        public float TapDelay { get; set; } //задержка между тапами
        public int CommonInfo_InitBalance { get; set; } // стартовый баланс
        public int CommonInfo_InitCrystalls { get; set; } // Начальное количество монет
        public int CommonInfo_MafiaCoef { get; set; } //дефолтый процент мафии
        public float CommonInfo_MafiaTime { get; set; } //дефолтый таймер мафии
        public int CommonInfo_Rpc { get; set; } // rpc
        public float CommonInfo_RpcGrow { get; set; } // rpc
        public float CommonInfo_BundleChance { get; set; }
        public float CommonInfo_BundleMultiplier { get; set; }
        public int CommonInfo_RpcUpgradeCost { get; set; } // rpc
        public float CommonInfo_RpcUpgradeCostGrow { get; set; } // rpc
        public int CommonInfo_EditPlayerCost { get; set; }
        public int CommonInfo_InvestorEveryMin { get; set; }
        public int CommonInfo_InvestorEveryMax { get; set; }
        public int CommonInfo_CrystalsForTutorial { get; set; }
        public string CommonInfo_ResurrectionCapitalThreshold { get; set; }
        public float CommonInfo_ResurrectionThresholdFactor { get; set; }
        public int CommonInfo_InvestorCrystallsForAdv { get; set; }
        public int CommonInfo_InvestorHoursDoubleRevenueForAdv { get; set; }
        public int CommonInfo_InvestorCrystallsForFree { get; set; }        
        public int CommonInfo_InvestorFastMoneyTimeMinutes { get; set; }
        public int CommonInfo_GoldRainPrice { get; set; }
        public int CommonInfo_ResetTimersPrice { get; set; }
        public int CommonInfo_DoubleRevenuePrice { get; set; }
        /// <summary>
        /// Public fields and the properties above are both read and written by Json.NET, so each
        /// name must match its key in params.json.
        /// </summary>
        public float CommonInfo_FiremanActivModeCheckEveryMin;
        public float CommonInfo_FiremanPassiveModeCheckEveryMin;
        public float CommonInfo_FiremanTimeoutBeforeNextFireMin;
        public float CommonInfo_FiremanTimeoutOppositeMin;
        public float CommonInfo_FiremanTimeoutBeforeNextFireMin2;
        public float CommonInfo_FiremanChanceActiveMode;
        public float CommonInfo_FiremanChancePassiveMode;
        public float CommonInfo_FiremanMaxDurationHours;
        public float CommonInfo_FiremanDurationRange;
        public float CommonInfo_FiremanStepTimeHours;

        public float[] CommonInfo_FiremanBuildingDistribution;
        public float[] CommonInfo_FiremanCrystalsBuildingCoefs;
        public float[] CommonInfo_FiremanCrystalsLevelCoefs;
        public float CommonInfo_FiremanCrystalsCoef;
        public float[] CommonInfo_FiremanTimeOverride; // Часы, в которые мы принудительно активим пожар

        // Инвестор
        public float[] Investor_Chances { get; set; }



        public CommonInfo.PassiveRevenueFactor[] CommonInfo_PassiveRevenueFactors;
        public uint CommonInfo_TaskRevenueAutocollect;
        public uint CommonInfo_TaskRevenueBuilding;
        public uint CommonInfo_TaskRevenueMafia;
        public uint CommonInfo_TaskRevenueVote;
        public uint CommonInfo_TaskRevenueResurrection;
        public uint CommonInfo_TaskRevenueSuperAbility;
        public uint CommonInfo_TaskRevenueTap;

        public int[] CommonInfo_BuildingMafiaFactors;
        public bool CommonInfo_DisableLocalPurchaseCheck;

        public uint CommonInfo_ResurrectionPowerCoef;
        public uint CommonInfo_ResurrectionPowerCoefAdditional;
        public uint CommonInfo_ResurrectionTechPointsCoef;
        public uint CommonInfo_ResurrectionTechPointsCoefAdditional;

        public int CommonInfo_InfinitBuildingRevenueUpgradePriceCoef;
        public float CommonInfo_InfinitBuildingRevenueUpgradePriceFactor;
        public float CommonInfo_InfinitBuildingRevenueMultiplier;

        /// <summary>
        /// Maps a Resources path to a file name in persistentDataPath. SaveParameters fills it
        /// through ExportAbility, and it is serialized with the rest of params.json.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ResourceOverride;
        
        /// <summary>
        /// JsonIgnore keeps this out of params.json. It is read from cards.json and written to
        /// "export cards.json" separately. The initializer ensures that an instance built by
        /// Json.NET, or by Instance, has a non-null TechInfo.
        /// </summary>
        [JsonIgnore] public TechInfo CommonInfo_Tech = new TechInfo();

        /// <summary>
        /// The shape of cards.json: price factor, four progression arrays and the card list.
        /// </summary>
        public class TechInfo
        {
            public float CommonInfo_TechCardPriceFactor;
            public float[] CardProgressionGoldUp;
            public float[] CardProgressionGoldDown;
            public float[] CardProgressionSimpleUp;
            public float[] CardProgressionSimpleDown;

            public TechCard[] Cards;
        }

        public BuildingInfoOverride[] BuildingInfos { get; set; }

        /// <summary>
        /// Overwrites the files in persistentDataPath with the bundled TextAssets under
        /// Resources/json. The assets named "params" and "cards" become params.json and cards.json
        /// (the names LoadParametersIfExist reads) and every other asset becomes "&lt;name&gt;.txt".
        /// </summary>
        public static void RestoreDefaultMath()
        {
            var resources = Resources.LoadAll<TextAsset>("json");
            for (int i = 0; i < resources.Length; i++)
            {
                string fname;

                // The comparison is exact and case-sensitive. Only these two names get the .json
                // extension that LoadParametersIfExist looks for.
                if (resources[i].name == "params" || resources[i].name == "cards")
                {
                    fname = string.Format("{0}.json", resources[i].name);
                }
                else
                {
                    fname = string.Format("{0}.txt", resources[i].name);
                }
                var fp = Path.Combine(Application.persistentDataPath, fname);
                // WriteAllBytes replaces any existing file, including downloaded ones with the
                // same name.
                File.WriteAllBytes(fp, resources[i].bytes);
            }
            // Logged after every restore, including the retry made from LoadParametersIfExist's
            // catch block.
            Logger.Warn("'params.json not downloaded, restoring default");
        }

        public static StringBuilder sbLog = new StringBuilder();
        public static void LoadParametersIfExist()
        {
            Active = false;
            string fp = Path.Combine(Application.persistentDataPath, "params.json");

            // When params.json is missing, the bundled copy is written first so that the read
            // below can find it.
            if (!File.Exists(fp))
            {
                RestoreDefaultMath();
            }
            
            try
            {
                string json = File.ReadAllText(fp, Encoding.UTF8);
                // An exception here or in the cards read skips the assignment below and goes to
                // the catch block.
                var parameters = JsonConvert.DeserializeObject<RemoteParametersOverride>(json);

                // cards.json is optional. Without it, CommonInfo_Tech keeps the empty TechInfo
                // from the field initializer.
                fp = Path.Combine(Application.persistentDataPath, "cards.json");
                if (File.Exists(fp))
                {
                    json = File.ReadAllText(fp, Encoding.UTF8);
                    parameters.CommonInfo_Tech = JsonConvert.DeserializeObject<TechInfo>(json);
                }

                // The singleton is swapped only after both reads succeed, so a failed read leaves
                // the previous _instance in place.
                _instance = parameters;
                Active = true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Example: _attempts starts at 1. The first failure lowers it to 0, restores the
                // bundled files (overwriting downloaded ones) and loads again. A second failure
                // only logs, and Active stays false.
                if (_attempts > 0)
                {
                    _attempts--;
                    RestoreDefaultMath();
                    LoadParametersIfExist();
                }

                return;
            }
        }

        /// <summary>
        /// Records path -&gt; fileName in ResourceOverride, then copies the Resources asset to
        /// persistentDataPath/fileName. Dictionary.Add throws on a repeated path, and the entry is
        /// added even when the asset is then missing.
        /// </summary>
        private static void ExportAbility(string path, string fileName) // пересохраняем необходимые настройки
        {
            // The entry is added before the asset is loaded. SaveParameters creates a new
            // dictionary each run, so keys do not collide with a previous save.
            Instance.ResourceOverride.Add(path, fileName);
            
            var asset = Resources.Load<TextAsset>(path); // загружаем настройки способностей
            if (asset == null)
            {
                throw new FileNotFoundException("Файл настроек способности не найден: " + path, path);
            }

            // FileMode.Create truncates an existing file of that name before the asset bytes are
            // written.
            var fs = new FileStream(Path.Combine(Application.persistentDataPath, fileName), FileMode.Create);
            fs.Write(asset.bytes, 0, asset.bytes.Length);
            fs.Flush();
            fs.Dispose();
        }
        
        public static void SaveParameters()
        {
            // Does nothing outside the editor.
            if (!Application.isEditor) return;
            Defaults.SaveCurrentState(); // cохраняеm текущие параметры по умолчанию
            
            // Тех шоп 
            Instance.CommonInfo_Tech.CommonInfo_TechCardPriceFactor = Defaults.TechCardPriceFactor;
            Instance.CommonInfo_Tech.CardProgressionGoldUp = Defaults.CardProgressionGoldUp;
            Instance.CommonInfo_Tech.CardProgressionGoldDown = Defaults.CardProgressionGoldDown;
            Instance.CommonInfo_Tech.CardProgressionSimpleUp = Defaults.CardProgressionSimpleUp;
            Instance.CommonInfo_Tech.CardProgressionSimpleDown = Defaults.CardProgressionSimpleDown;
            // Stores the TechCardManager.TechCards array itself, so the export below serializes
            // the live card data.
            Instance.CommonInfo_Tech.Cards = TechCardManager.TechCards;

            // Здания  
            Instance.BuildingInfos = new BuildingInfoOverride[Game.Instance.BuildingInfos.Length];
            // Calls SaveCurrentState on every building before the exports that follow.
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)
            {
                Game.Instance.BuildingInfos[i].SaveCurrentState();          // выгружаем настройки фабрик
            }
            
            // Статик настройки
            Instance.ResourceOverride = new System.Collections.Generic.Dictionary<string, string>(5);
            // Six fixed exports, then one per building. A repeated path, such as two buildings
            // with the same name, makes Dictionary.Add throw and stops the save.
            ExportAbility("Abilities/Auto click", "AutoClick.txt"); 
            ExportAbility("Abilities/Chance of money bundle", "BuksBundle.txt"); 
            ExportAbility("Abilities/Fast money", "Fastmoney.txt"); 
            ExportAbility("Abilities/Hand of Midas", "GoldenRain.txt"); 
            ExportAbility("Abilities/Turbo building", "Workaholic.txt");
            ExportAbility("Buildings/building.all.revenue", "building.all.revenue.txt"); 
            
            // Each building's source is "Buildings/<name>", and the target is named by Idx. For
            // example, Idx 3 becomes building_3.txt.
            for (int i = 0; i < Game.Instance.BuildingInfos.Length; i++)                            // Здания
            {
                string buildingName = Game.Instance.BuildingInfos[i].name;
                int idx = Game.Instance.BuildingInfos[i].Idx;
                ExportAbility("Buildings/"+buildingName, string.Format("building_{0}.txt", idx)); 
            } 

            // Параметры
            var json = JsonConvert.SerializeObject(Instance, Formatting.Indented);
            // The "export " prefix keeps this output apart from params.json, which
            // LoadParametersIfExist reads, so saving does not change the next load.
            var writer = new StreamWriter(Path.Combine(Application.persistentDataPath, "export params.json"), false,
                Encoding.UTF8);
            writer.Write(json);
            writer.Flush();
            writer.Dispose();


            // Parameters of tech cards
            json = JsonConvert.SerializeObject(Instance.CommonInfo_Tech, Formatting.Indented);
            // Written separately because CommonInfo_Tech is excluded from the params export by
            // JsonIgnore.
            writer = new StreamWriter(Path.Combine(Application.persistentDataPath, "export cards.json"), false, Encoding.UTF8);
            writer.Write(json);
            writer.Flush();
            writer.Dispose();
        }

        /// <summary>
        /// The coroutine runs on Game.Instance when it exists, otherwise on the scene's Splash.
        /// With a callback, the result goes to the callback; without one, message boxes report it.
        /// </summary>
        public static void DownloadParameters(Action<bool> callback = null)
        {
            if (Game.Instance != null)
            {
                Game.Instance.StartCoroutine(Download(callback));
            }
            else
            {
                var splash = GameObject.FindObjectOfType<Splash>();
                splash.StartCoroutine(Download(callback));
            }
        }

        private static IEnumerator Download(Action<bool> callback)
        {
            var splash = GameObject.FindObjectOfType<Splash>();
            // The WWW request starts as soon as it is constructed. The loop below only polls it.
            WWW www = new WWW("https://api.mathhost.example/v1/math.zip");
		    if (splash != null && splash.DebugText != null)
            {
                splash.DebugText.text = "Loading ...";
            }

            // The deadline is 10 seconds of real time, so Time.timeScale does not affect it. The
            // loop yields once per frame until the request is done, fails or passes the deadline.
            float timeout = Time.realtimeSinceStartup + 10f;
            while (!www.isDone && string.IsNullOrEmpty(www.error))
            {
                if (timeout < Time.realtimeSinceStartup)
                {
                    break;
                }

                yield return null;
            }

            // Covers both a reported error and a request that was still running at the deadline.
            if (!string.IsNullOrEmpty(www.error) || !www.isDone)
            {
                if (callback == null)
                {
                    PanelManager.CloseAll();
                    MessageBox.Show(MessageBox.ViewType.Boss, "xxX CHEATS Xxx", "Не удалось загрузить params.json: " + www.error, "OK");
                }
                else
                {
                    callback(false);
                }

                if (splash != null && splash.DebugText != null)
                    splash.DebugText.text = "Error: " + (www.isDone ? "web error" : "Timeout");
                yield break;
            }

            yield return new WaitForSeconds(1);

            // Only bytesDownloaded bytes are written, replacing any earlier math.zip.
            var zipStream = new FileStream(Path.Combine(Application.persistentDataPath, "math.zip"), FileMode.Create);
            zipStream.Write(www.bytes, 0, www.bytesDownloaded);
            zipStream.Flush();
            zipStream.Dispose();
	       

            try
            {
                sbLog.AppendLine("Start extract math.zip");
                string filePath = Path.Combine(Application.persistentDataPath, "math.zip");
                // FlattenFoldersOnExtract places every entry directly in persistentDataPath, where
                // LoadParametersIfExist looks. OverwriteSilently replaces existing params.json,
                // cards.json and text files.
                var zip = ZipFile.Read(filePath);
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                zip.FlattenFoldersOnExtract = true;
                zip.ExtractAll(Application.persistentDataPath, ExtractExistingFileAction.OverwriteSilently);
                zip.Dispose();
                sbLog.AppendLine("Start read timestamp");
                string lastModified;
                // The header is optional. Without it, extraction still counts as success, but
                // math.zipt is not rewritten.
                if (www.responseHeaders.TryGetValue("LAST-MODIFIED", out lastModified))
                {
                    string format;
                    // A "GMT" header uses the GMT literal, and anything else uses the UTC pattern.
                    // A value matching neither makes ParseExact throw into the catch block below.
                    if (lastModified.Contains("UTC"))
                    {
                        format = "ddd, dd MMM yyyy HH:mm:ss 'UTC'";
                    }
                    else if (lastModified.Contains("GMT"))
                    {
                        format = "ddd, dd MMM yyyy HH:mm:ss 'GMT'";
                    }
                    else
                    {
                        format = "ddd, dd MMM yyyy HH:mm:ss 'UTC'";
                    }
                    // AssumeUniversal treats the parsed text as UTC. The ToUniversalTime calls
                    // below keep the stored text in UTC.
                    var timestamp = DateTime.ParseExact(lastModified, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal);
                    sbLog.AppendLine("timestamp is " + timestamp.ToUniversalTime().ToString("dd/MM/yy HH:mm:ss"));

                    // math.zipt holds the time as plain UTF-8 text in "dd/MM/yy HH:mm:ss" form,
                    // with a two-digit year.
                    var timestampFile = new FileStream(Path.Combine(Application.persistentDataPath, "math.zipt"), FileMode.Create);
                    sbLog.AppendLine("path: " + Path.Combine(Application.persistentDataPath, "math.zipt"));
                    byte[] stringBytes = Encoding.UTF8.GetBytes(timestamp.ToUniversalTime().ToString("dd/MM/yy HH:mm:ss"));
                    timestampFile.Write(stringBytes, 0, stringBytes.Length);
                    timestampFile.Flush();
                    timestampFile.Close();
                }
            }
            catch (Exception e)
            {
                // sbLog only grows; nothing here clears it between downloads.
                sbLog.AppendLine("[ERROR] " + e.Message + "; " + e.StackTrace);
                Debug.LogException(e);
                // Without a callback, execution continues to the "Ready" text and restart prompt
                // below, even after this exception.
                if (callback != null)
                {
                    callback(false);
                    yield break;
                }
            }
		    
            if (splash != null && splash.DebugText != null)
            {
                splash.DebugText.text = "Ready";
            }
            // Without a callback, open panels are closed and a box offers a restart whose button
            // calls Application.Quit. Otherwise the caller gets true.
            if (callback == null)
            {
                PanelManager.CloseAll();
                MessageBox.Show(MessageBox.ViewType.Boss, "xxX CHEATS Xxx", "Необходимо перезапустить приложение", "Перезапустить", i =>
                {
                    Application.Quit();
                });
            }
            else
            {
                callback(true);
            }
        }
    }
