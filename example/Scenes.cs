// The start: the code that builds each of the game's scenes when it is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Registers the scene builders with the engine stand-in: 0 the splash, 1 the city, the PvP map, the moon base.</summary>
		public static void Register()
		{
			SceneManager.RegisterScene(0, "Splash", Splash);
			SceneManager.RegisterScene(1, "Main", City);
			SceneManager.RegisterScene((int)Da.Scenes.Map, "Map", Map);
			SceneManager.RegisterScene((int)Da.Scenes.Moon, "Moon", Moon);
		}

		/// <summary>The splash: one root object (kept across the load by the Splash itself) with its art, spinner and hint text.</summary>
		static void Splash()
		{
			var b = new SceneBuilder("Splash");
			b.OnRoot<global::Splash>();
			b.Fill();
		}

		/// <summary>The city: Game and the HUD, the tap receiver with the building view, the panels under PanelManager, one message
		/// box per type, and the managers and popups the code finds.</summary>
		static void City()
		{
			var b = Scene(typeof(Game), typeof(StatsView), typeof(BuildingUpgradeView), typeof(ServerConnection), typeof(SocialLink),
				typeof(LoginController), typeof(TutorialManager), typeof(TapOnScreenController), typeof(ChangeBackground), typeof(AchievementsManager),
				typeof(AnimateCrystalls), typeof(MainCharacterAnimationController), typeof(PassiveRevenuePopup),
				typeof(PvpUiNotificationManager), typeof(ImmersiveView), typeof(EarlyCollectView), typeof(Investor), typeof(BuildingSelector), typeof(RessurectionAnim));
			var game = b.Get<Game>();
			// The buildings' level animation prefabs hold the skeleton and its switch-off.
			foreach (var info in Resources.LoadAll<BuildingInfo>("Buildings"))
				if (info.LevelAnimation().GetComponent<SwitchoffDelayed>() == null) info.LevelAnimation().gameObject.AddComponent<SwitchoffDelayed>();
			var render = Child<RawImage>(b.Add<BuildingView>(b.Add<TapReciever>().transform), "renderImage");
			Set(b.Get<BuildingView>(), "_renderImage", render);
			Set(b.Get<BuildingView>(), "_prefabParent", Child<Transform>(b.Get<BuildingView>(), "prefabParent"));
			Child<RectTransform>(render, "BL");
			Child<RectTransform>(render, "TR").anchoredPosition = new Vector2(300, 400);
			var selector = b.Get<BuildingSelector>();
			b.Add<BuildingSelectorViewItem>(selector.transform, "Icon");
			var supers = Child<RectTransform>(b.Canvas, "Supers");
			foreach (var t in new[] { typeof(FastMoneyAbility), typeof(TurboBuildingAbility), typeof(AutoClickAbility), typeof(BundleChanceAbility), typeof(HandOfMidasAbility) })
				Graphic(b.Add(t, supers).gameObject.AddComponent<Button>());
			// The attack popup fades on the CanvasGroup of its object.
			var notification = b.Add<PvpUiNotificationSimple>();
			notification.gameObject.AddComponent<CanvasGroup>();
			Set(b.Get<PvpUiNotificationManager>(), "_notification", notification);
			var bossWindow = Child<RectTransform>(b.Canvas, "BossWindow");
			b.Add<Boss>(bossWindow);
			b.Add<PvpEmoji>(bossWindow);
			bossWindow.gameObject.SetActive(false);

			// The panels (closed) under PanelManager, with the views they hold.
			var panels = b.Add<PanelManager>();
			var upgrades = Panel(b, panels, "[P] Upgrades", typeof(PlayerUpgradesView));
			var shop = Panel(b, panels, "[P] Shop", typeof(CardsShop), typeof(OfferWallShow));
			var lab = Panel(b, panels, "[P] Lab", typeof(TechCardManager), typeof(CardsListAll), typeof(CardsLink));
			var council = Panel(b, panels, "[P] Council", typeof(ConcilRating), typeof(ConcilVoting), typeof(ConcilLaw), typeof(ConcilTopView), typeof(ConcilWin));
			Panel(b, council, "[P] Resurrection", typeof(ConcilRessurection));
			// The tasks manager wakes with the HUD (the tutorial and the notification star use it); its rows are in the tasks panel,
			// each with its claim button bound to Take.
			var tasksPanel = Panel(b, panels, "[P] Tasks", typeof(AchievementsView));
			var taskRow = b.Add<TaskItem>(tasksPanel.transform, "taskTemplate", false);
			var take = Child<Button>(taskRow, "button");
			Set(taskRow, "_button", take);
			UnityEventTools.AddPersistentListener(take.onClick, taskRow.Take);
			taskRow.gameObject.SetActive(false);
			Set(b.Add<TasksManager>(), "_template", taskRow);
			Panel(b, panels, "[P] Statistics", typeof(StatisticsView));
			Panel(b, panels, "[P] Settings", typeof(SettingsPanel), typeof(ChangeUiLanguage));
			Panel(b, panels, "[P] Edit Player", typeof(EditPlayerController));
			Panel(b, panels, "[P] Edit Gender");
			Panel(b, panels, "[P] Profile", typeof(ProfileView));
			var offersPanel = Panel(b, panels, "[P] Offers", typeof(OffersView));
			var offersRevenue = Panel(b, panels, "[P] Offers Revenue", typeof(OffersRevenueView));
			Set(b.Get<OffersRevenueView>(), "_panel", offersRevenue);
			var progress = Panel(b, panels, "[P] Progress", typeof(ProgressAlert));
			Set(b.Get<ProgressAlert>(), "_panel", progress);
			Set(game, "_rate", Panel(b, panels, "[P] Rate", typeof(RateView)));
			Set(panels, "_wait", Panel(b, panels, "[P] Wait"));
			Panel(b, panels, "[P] Card", typeof(CardPreview));
			var bug = Panel(b, panels, "[P] Bug Report").gameObject.AddComponent<BugReportView>();  // Send hides its own object: the panel
			Panel(b, panels, "[P] Cheats", typeof(Cheats));
			// The crystal shop's items (each with its buy button bound to Buy; the tutorial's step 8 points at Reset timers), the
			// offerwall's credits poll, and the card preview (it shows and hides itself, out of the panel; its first child zooms).
			foreach (var id in new[] { ShopItem.Type.GoldRain, ShopItem.Type.ResetTimers, ShopItem.Type.DoubleRevenue, ShopItem.Type.Crystals1 })
			{
				var item = b.Add<ShopItem>(shop.transform, id.ToString(), false);
				item.Id = id;
				UnityEventTools.AddPersistentListener(Child<Button>(item, "Buy").onClick, item.Buy);
				if (id == ShopItem.Type.ResetTimers) Set(b.Get<TutorialManager>(), "_buyReset", item);
			}
			b.Add<OfferWallController>();
			var preview = b.Get<CardPreview>();
			preview.transform.SetParent(b.Canvas.transform, false);
			Child<RectTransform>(preview, "Card");
			preview.gameObject.SetActive(false);
			// The task rows are laid out by the panel (a task taken slides out of it).
			tasksPanel.gameObject.AddComponent<VerticalLayoutGroup>();
			taskRow.gameObject.AddComponent<LayoutElement>();
			var tutor = b.Get<TutorialManager>();
			Set(tutor, "_shoPanel", shop);
			Set(tutor, "_councilPanel", council);
			Set(tutor, "_labPanel", lab);
			Set(tutor, "_upgradesPanel", upgrades);
			// The bottom bar: toggles in the panel manager's group, each bound to its panel's Toogle.
			var bar = Child<CanvasGroup>(tutor, "bottomBar");
			var barGroup = Child<ToggleGroup>(bar, "group");
			barGroup.allowSwitchOff = true;
			Set(tutor, "_bottomBar", bar);
			Set(panels, "_toggleGroup", barGroup);
			foreach (var (field, panel) in new[] { ("_tapUpgradesButton", upgrades), ("_shopButton", shop), ("_labButton", lab), ("_coucilButton", council) })
			{
				var toggle = Child<AdvancedToggle>(bar, field.TrimStart('_'));
				toggle.group = barGroup;
				UnityEventTools.AddVoidPersistentListener(toggle.onValueChanged, panel.Toogle);
				Set(tutor, field, toggle);
			}
			// The building's buy button, which the tutorial points at (and the council's resurrection button, see Council).
			var upgradeView = b.Get<BuildingUpgradeView>();
			var buyBuilding = Child<Button>(upgradeView, "buyButton");
			UnityEventTools.AddPersistentListener(buyBuilding.onClick, upgradeView.OnBuy);
			Set(upgradeView, "_buyButton", buyBuilding);
			Set(tutor, "_buyBuildingButton", buyBuilding);
			// The small tutor: a hint bar (hidden until step 4) that is tapped, its text first, then the mark the task flies from.
			var smallTutor = Child<Button>(tutor, "smallTutor");
			UnityEventTools.AddPersistentListener(smallTutor.onClick, tutor.OnSmallTutorTap);
			Set(tutor, "_smallTutorText", Child<Text>(smallTutor, "smallTutorText").gameObject.AddComponent<I2.Loc.Localize>());
			Child<RectTransform>(smallTutor, "mark");
			Set(tutor, "_smallTutor", smallTutor);
			smallTutor.gameObject.SetActive(false);
			// The HUD buttons to the tasks, the PvP map, the moon base (the tutorial mutes and replays these three's scene calls) and
			// the offers.
			foreach (var (field, call) in new (string, UnityEngine.Events.UnityAction)[] { ("_tasksButton", tasksPanel.Toogle), ("_pvpButton", game.GoToMap),
				("_moonButton", game.GoToMoon), ("_offersButton", offersPanel.Show) })
			{
				var button = Child<Button>(b.Canvas, field.TrimStart('_'));
				UnityEventTools.AddPersistentListener(button.onClick, call);
				if (field != "_offersButton") Set(tutor, field, button);
				if (field != "_tasksButton") Set(game, field, button);
			}
			Set(b.Get<ConcilRating>(), "_concilToggle", tutor.GetType().GetField("_coucilButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(tutor));

			// What the code finds next to or above a referenced object.
			var stats = b.Get<StatsView>();
			Set(stats, "_war", Child<Text>(Child<Image>(stats, "War"), "war"));
			// The passive revenue popup slides its rect in and out: its text and x2 button (bound to ShowX2Dialog) are in it.
			var passive = b.Get<PassiveRevenuePopup>();
			var passiveRect = Child<RectTransform>(passive, "rect");
			Set(passive, "_rect", passiveRect);
			Set(passive, "_text", Child<Text>(passiveRect, "text"));
			var x2 = Child<Button>(passiveRect, "buttonX2");
			UnityEventTools.AddPersistentListener(x2.onClick, passive.ShowX2Dialog);
			Set(passive, "_buttonX2", x2);
			passiveRect.gameObject.SetActive(false);
			var character = b.Get<MainCharacterAnimationController>();
			character.gameObject.AddComponent<SkeletonGraphic>();
			var massive = Child<RectTransform>(character, "massiveRect");
			massive.gameObject.AddComponent<Animation>().clip = Resources.Load<AnimationClip>("Massive");
			Child<RectTransform>(massive, "Target");
			Set(character, "_massiveRect", massive);
			Set(character, "_animsIdle", new[] { "idle" });
			Set(character, "_animGold", new[] { "catch_gold" });
			b.Get<ChangeBackground>().gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>("bg_original");
			var alert = b.Get<ProgressAlert>();
			UnityEventTools.AddPersistentListener(Child<Button>(alert, "OK").onClick, alert.Apply);
			var sides = alert.gameObject.AddComponent<ToggleGroup>();
			foreach (var side in new[] { "_remote", "_local" })
			{
				var ui = b.Add<ProgressAlertToggleUi>(alert.transform, side.TrimStart('_'), false);
				var toggle = ui.gameObject.AddComponent<Toggle>();
				toggle.group = sides;
				Set(ui, "_toggle", toggle);
				var id = side == "_remote" ? 0 : 1;
				toggle.onValueChanged.AddListener(on => alert.OnToggleChanged(id));
				UnityEventTools.AddPersistentListener(toggle.onValueChanged, ui.OnToogleChanged);
				Set(alert, side, ui);
			}
			// The first-run dialog: nickname, country, and the button with its text and spinner.
			var initDialog = Child<RectTransform>(tutor, "InitDialog");
			var initButton = Child<Button>(initDialog, "InitDialogButton");
			UnityEventTools.AddPersistentListener(initButton.onClick, tutor.SaveName);
			Set(tutor, "_initDialog", initDialog);
			Set(panels, "_initialDialog", initDialog);
			Set(tutor, "_initDialogButtonText", Child<Text>(initButton, "initDialogButtonText"));
			Set(tutor, "_initDialogSpinner", Child<RectTransform>(initButton, "initDialogSpinner"));
			var nickname = Child<InputField>(initDialog, "nicknameStep0");
			TextChanged[nickname] = initButton.gameObject.AddComponent<ValidatePlayerName>().Validate;
			Set(tutor, "_nicknameStep0", nickname);
			Set(game, "_nicknameStep0", nickname);
			Set(tutor, "_countryDropdown", Child<Dropdown>(initDialog, "countryDropdown"));
			initDialog.gameObject.SetActive(false);
			var edit = b.Get<EditPlayerController>();
			var editInput = Child<InputField>(edit, "input");
			Set(edit, "_input", editInput);
			TextChanged[editInput] = edit.Validate;

			// Templates and arrays the code copies or indexes.
			foreach (var view in new Component[] { b.Get<PlayerUpgradesView>(), b.Get<TechCardManager>() })
			{
				var row = b.Template<PlayerUpgradeItem>("template", true);
				row.gameObject.AddComponent<Image>();
				var buy = Child<Button>(row, "[B] Buy");
				UnityEventTools.AddPersistentListener(buy.onClick, row.OnBuy);
				Set(row, "_buyButton", buy);
				Set(row, "_popupText", Child<Text>(Child<Image>(row, "popupText"), "Text").transform.parent);
				Set(view, "_template", row);
				Set(view, "_separatorTemplate", b.Template<BottonPanelSeparator>("separatorTemplate"));
			}
			Set(b.Get<TechCardManager>(), "Prefab", b.Template<LabBuyButton>("labBuyButton", true));
			Set(b.Get<StatisticsView>(), "_superabilityCount", Many<Text>(b.Get<StatisticsView>(), "superabilityCount", 5));
			var cardsShop = b.Get<CardsShop>();
			var offers = new CardsShop.CardOffer[4];
			for (int i = 0; i < offers.Length; i++)
			{
				var o = Child<Image>(cardsShop, "Offer" + i);
				offers[i] = new CardsShop.CardOffer { GetPrice = b.Add<CardsShopItemPrice>(o.transform, "Price", false), Icon = Child<Image>(o, "Icon"),
					Price = Child<Text>(o, "PriceText"), Bkg = o, ButtonBkg = Child<Image>(o, "ButtonBkg") };
				// The offer's buy button is drawn by its background, bound to BuyCard with the offer's index.
				var buyCard = offers[i].ButtonBkg.gameObject.AddComponent<Button>();
				Graphic(buyCard);
				UnityEventTools.AddIntPersistentListener(buyCard.onClick, cardsShop.BuyCard, i);
				Set(offers[i].GetPrice, "_buyButton", buyCard);
			}
			Set(cardsShop, "_offers", offers);

			// Game's prefabs (the pool copies them) and effects (inactive until shown).
			Transform Effect(string name, params Type[] types)
			{
				var go = new GameObject(name, types);
				go.transform.SetParent(game.transform, false);
				go.SetActive(false);
				return go.transform;
			}
			Transform Drop(string name, bool gold)
			{
				var drop = Prefab(name).AddComponent<DropItem>();
				Set(drop, gold ? "_isGold" : "_isBuks", true);
				if (gold) drop.gameObject.AddComponent<SkeletonGraphic>();
				Set(drop, "_animIdle", gold ? new[] { "gold_loop", "gold_land", "gold2_loop", "gold2_land" } : new[] { "idle" });
				return drop.transform;
			}
			var flying = Prefab("FlyingoffMoney");
			flying.AddComponent<Text>();
			flying.AddComponent<FlyingOffMoney>();
			var buildingLock = Prefab("BuildingLock");
			buildingLock.AddComponent<SpriteRenderer>();
			Set(game, "_resources", new Game.Resources
			{
				Bucks = Drop("Bucks", false), BucksBundle = Drop("BucksBundle", false), BucksGoldRain = Drop("BucksGoldRain", true),
				FlyingoffMoney = flying.transform, BuildingLock = buildingLock,
				CashExplosion = Effect("CashExplosion"), CashExplosionCollect = Effect("CashExplosionCollect"),
				GoodDeal = Effect("GoodDeal", typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>(),
				Workaholic = Effect("Workaholic", typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>(),
				LawVotingPopup = Effect("LawVotingPopup", typeof(DisableTimer)).GetComponent<DisableTimer>(),
			});
			Set(game, "_canvasTransform", b.CanvasTransform);
			Set(game, "_buildingSelector", selector.transform);
			// The crystals prompt stays on (the map finds it), its prompts off until shown.
			var buyTutor = b.Add<BuyTutor>();
			foreach (var prompt in new[] { "missing", "ability" })
			{
				var p = Child<RectTransform>(buyTutor, prompt);
				Set(buyTutor, "_" + prompt, p);
				Set(buyTutor, "_" + prompt + "Text", Child<Text>(p, prompt + "Text"));
				p.gameObject.SetActive(false);
			}

			// The developer tools: the cheats' input fields (their text shows in a Text the buttons pass), the log console
			// (on, with its row prefab), the bug report's input and send button; the rate popup's stars; a settings button
			// with its click sound.
			var cheats = b.Get<Cheats>();
			foreach (var input in new[] { "BalanceInput", "RpcInput", "CrystalsInput", "OffsetInput", "MoneyLimitInput" }) Typed(cheats, input);
			var console = b.Add<DraggableConsoleController>();
			console.Log = Prefab("Log");
			var logRow = Child<RectTransform>(console.Log.transform, "ButtonLog").gameObject.AddComponent<ConsoleButton>();
			logRow.LogText = Child<Text>(logRow, "LogText");
			logRow.Icon = Child<Image>(logRow, "Icon");
			(logRow.StackTrace = Child<Text>(logRow, "StackTrace")).gameObject.SetActive(false);
			logRow.CollapseCount = Child<Text>(Child<Image>(logRow, "Badge"), "CollapseCount");
			logRow.CollapseCount.transform.parent.gameObject.SetActive(false);
			var bugText = Typed(bug, "BugInput", bug.Check);
			Set(bug, "InputText", bugText);
			var send = Child<Button>(bug, "Send");
			send.onClick.AddListener(bug.Send);
			Set(bug, "Button", send);
			Set(b.Get<RateView>(), "_stars", Many<Image>(b.Get<RateView>(), "Star", 5));
			var soundButton = b.Add<ClickSound>(b.Get<SettingsPanel>().transform, "SoundButton").gameObject.AddComponent<Button>();
			Graphic(soundButton);
			soundButton.onClick.AddListener(b.Get<SettingsPanel>().SoundPressed);
			Council(b, panels);
			Finish(b, typeof(Fireman), typeof(ChestController), typeof(TechUpgradePopup), typeof(UiDailyRevenue),
				typeof(CrystallPopup));
		}

		/// <summary>The PvP map: PvpManager with its views (the offers panel under it and its button), the tournament views, the battle popups.</summary>
		static void Map()
		{
			var b = Scene(typeof(PvpManager), typeof(PvpCity), typeof(PvpCloudController), typeof(PvpDefenseTimer), typeof(PvpShieldTimer),
				typeof(PvpSyncPositions), typeof(PvpTutorialManager), typeof(PvpEmoji), typeof(TournamentBoostManager), typeof(TournamentButton),
				typeof(PvpUiNotificationManager), typeof(PinchZoom), typeof(AnimateCrystalls));
			var pvp = b.Get<PvpManager>();
			var panels = b.OnRoot<PanelManager>();
			// The offers button (the code shows it once offers are there) opens the map's offers panel.
			var offersButton = Child<Button>(b.Canvas, "offersButton");
			UnityEventTools.AddPersistentListener(offersButton.onClick, Panel(b, pvp, "[P] Offers", typeof(OffersView)).Show);
			Set(pvp, "_offersButton", offersButton);
			Panel(b, pvp, "[P] Lab", typeof(TechCardManager));
			Panel(b, pvp, "[P] Profile", typeof(ProfileView));
			// The other player's profile, as the city holds it (a battle row's tap opens it).
			Set(b.Add<ProfileView>(Panel(b, pvp, "[P] Profile Other").transform, "ProfileOther", false), "_isOther", true);
			Panel(b, pvp, "[P] Battles", typeof(PvpUiAttacksAndDefeatsView));
			Panel(b, pvp, "[P] Tournament", typeof(TournamentTableView));
			Panel(b, pvp, "[P] Boost Shop", typeof(TournamentBoostShop));
			var results = Panel(b, pvp, "[P] Tournament Results", typeof(TournamentBattleResults));
			Set(b.Get<TournamentBattleResults>(), "_panel", results);
			Set(panels, "_wait", Panel(b, pvp, "[P] Wait"));
			Set(b.Get<PvpUiNotificationManager>(), "_notification", b.Add<PvpUiNotification>());
			Set(pvp, "_messageBox", b.Add<MessageBoxView>(null, "PvpMessageBox", false));
			var clicker = b.Add<PvpClicker>();
			Set(clicker, "_hqDatas", new[] { new PvpClicker.HqData { Codes = "", Folder = "Default" } });
			clicker.gameObject.SetActive(false);
			// The counts sit on badges the code hides; no first-run dialog; the attack and confirm buttons (the tutorial's hand
			// waits on them); the target card holding its texts; the timers' canvas groups; the city's ten buildings.
			Set(pvp, "_availableAttacks", Child<Text>(Child<Image>(pvp, "attacksBadge"), "availableAttacks"));
			Set(pvp, "_battlesLogCount", Child<Text>(Child<Image>(pvp, "battlesLogBadge"), "battlesLogCount"));
			var attack = Child<Button>(pvp, "attackButton");
			UnityEventTools.AddPersistentListener(attack.onClick, pvp.Attack);
			var noDialog = Child<RectTransform>(panels, "initialDialog");
			noDialog.gameObject.SetActive(false);
			var card = Child<RectTransform>(pvp, "tsBlock");
			var confirm = Child<Button>(card, "tsAttackSelectedButton");
			UnityEventTools.AddPersistentListener(confirm.onClick, pvp.AttackSelectedPlayer);
			var tutorial = b.Get<PvpTutorialManager>();
			foreach (var (o, f, v) in new (object, string, object)[] { (pvp, "_attackBtn", attack), (pvp, "_attackButton", attack),
				(pvp, "_tsBlock", card), (pvp, "_tsAttackSelectedButton", confirm), (panels, "_initialDialog", noDialog),
				(tutorial, "_attackButton", attack), (tutorial, "_selectTargetButton", confirm) })
				Set(o, f, v);
			foreach (var f in typeof(PvpManager).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				if (f.Name.StartsWith("_ts") && f.GetValue(pvp) == null && typeof(Graphic).IsAssignableFrom(f.FieldType))
					Set(pvp, f.Name, new GameObject(f.Name.Substring(1), f.FieldType) { transform = { parent = card } }.GetComponent(f.FieldType));
			// The pinch zooms the map in its scroll, which moves the zoom's content in its view.
			var mapScroll = Child<AdvancedScrollRect>(b.Get<PinchZoom>(), "mapScroll");
			(mapScroll.viewport, mapScroll.content) = ((RectTransform)mapScroll.transform, Child<RectTransform>(mapScroll, "mapContent"));
			Set(b.Get<PinchZoom>(), "Scroll", mapScroll);
			Set(b.Get<PinchZoom>(), "Content", mapScroll.content);
			b.Get<PvpDefenseTimer>().gameObject.AddComponent<CanvasGroup>();
			b.Get<PvpShieldTimer>().gameObject.AddComponent<CanvasGroup>();
			var buildings = Many<SkeletonAnimation>(b.Get<PvpCity>(), "building", 10);
			foreach (var x in buildings) x.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			Set(b.Get<PvpCity>(), "_buildings", buildings);
			// The league: the rows and boosts the views copy sit (inactive) in their lists; the table's level markers; a boost
			// that flies is drawn by an Image.
			T Row<T>(Component owner, string list, string name) where T : Component
			{
				var row = b.Add<T>(Child<RectTransform>(owner, list), name, false);
				row.gameObject.SetActive(false);
				return row;
			}
			var table = b.Get<TournamentTableView>();
			var scroll = Child<ScrollRect>(table, "scroll");
			var tableRow = Row<TournamentTableItem>(scroll, "rows", "row");
			scroll.content = (RectTransform)tableRow.transform.parent;
			scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
			tableRow.gameObject.AddComponent<LayoutElement>();
			var reward = Row<TournamentBoostBase>(table, "rewards", "reward");
			reward.gameObject.tag = "Template";
			var bar = Row<TournamentBoostBase>(b.Get<TournamentBoostManager>(), "bar", "boost");
			var shop = Row<TournamentBoostShopItem>(b.Get<TournamentBoostShop>(), "items", "item");
			var duel = b.Get<TournamentBattleResults>();
			var fly = Prefab("fly").AddComponent<Image>().gameObject;
			foreach (var (o, f, v) in new (Component, string, object)[] { (table, "_itemTemplate", tableRow), (table, "_template", reward),
				(table, "_separatorTop", Child<RectTransform>(scroll.content, "separatorTop")),
				(table, "_separatorSecond", Child<LayoutElement>(scroll.content, "separatorSecond")),
				(table, "_leagueProgress", Many<Image>(table, "leagueProgress", 3)), (table, "_leagueProgressText", Many<Text>(table, "leagueProgressText", 3)),
				(b.Get<TournamentBoostManager>(), "_template", bar), (bar, "_animTemplate", fly),
				(b.Get<TournamentBoostShop>(), "_template", shop), (shop, "_animTemplate", fly),
				(duel, "_templateYou", Row<TournamentBoostBase>(duel, "boostsYou", "boost")),
				(duel, "_templateEnemy", Row<TournamentBoostBase>(duel, "boostsEnemy", "boost")) })
				Set(o, f, v);
			// The crystals prompt stays on (the map finds it), its prompts off until shown.
			var buy = b.Add<BuyTutor>();
			foreach (var prompt in new[] { "missing", "ability" })
			{
				var p = Child<RectTransform>(buy, prompt);
				Set(buy, "_" + prompt, p);
				Set(buy, "_" + prompt + "Text", Child<Text>(p, prompt + "Text"));
				p.gameObject.SetActive(false);
			}
			var logRow = b.Template<PvpUiBattleItem>("battleRow");
			Set(b.Get<PvpUiAttacksAndDefeatsView>(), "_template", logRow);
			Finish(b, typeof(PvpResults), typeof(ChestController), typeof(TechUpgradePopup));
			// A battle row is drawn by its own Image; each outcome's text sits in the block the row shows for it.
			foreach (var row in b.Canvas.GetComponentsInChildren<PvpUiBattleItem>(true).Append(logRow))
			{
				row.gameObject.AddComponent<Image>();
				foreach (var (block, text) in new[] { ("_blockWin", "_winAmount"), ("_blockDefeat", "_defeatAmount"), ("_blockCancel", "_cancelAmount"),
					("_blockProgress", "_progressTime") })
					((Text)Field(row, text)).transform.SetParent(((GameObject)Field(row, block)).transform, false);
			}
			static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>The moon base: MoonBaseManager with the offers panel under it and its button, the base's animation.</summary>
		static void Moon()
		{
			var b = Scene(typeof(MoonBaseManager), typeof(AnimateCrystalls));
			var moon = b.Get<MoonBaseManager>();
			var panels = b.OnRoot<PanelManager>();
			// The offers button, on screen (the offers view hides it when the offer's time runs out), opens the moon's offers panel.
			var offersButton = Child<Button>(b.Canvas, "offersButton");
			UnityEventTools.AddPersistentListener(offersButton.onClick, Panel(b, moon, "[P] Offers", typeof(OffersView)).Show);
			Set(b.Get<OffersView>(), "_offersButton", offersButton);
			Panel(b, moon, "[P] Lab", typeof(TechCardManager));
			Set(panels, "_wait", Panel(b, moon, "[P] Wait"));
			var baseView = b.Add<MoonBaseAnimationController>().gameObject;
			baseView.AddComponent<SkeletonAnimation>();
			baseView.AddComponent<MeshRenderer>();
			Finish(b, typeof(ChestController), typeof(TechUpgradePopup));
		}

		/// <summary>Every scene after the splash: the managers kept across scenes (their own roots, which wake first), the root
		/// holder that the code searches under, the input, and one object per type given.</summary>
		static SceneBuilder Scene(params Type[] types)
		{
			var b = new SceneBuilder("Canvas", typeof(SoundManager), typeof(IapManager));
			b.OnRoot<ReferencesHolder>();
			b.Add<EventSystem>();
			// The camera; BugPostRender on it sends a bug report after the frame is drawn.
			var bug = Child<Camera>(b.Canvas, "Main Camera").gameObject.AddComponent<BugPostRender>();
			bug.Popup = Child<RectTransform>(bug, "Popup").gameObject;
			bug.PopupText = Child<Text>(bug.Popup.transform, "PopupText");
			bug.Popup.SetActive(false);
			foreach (var t in types) b.Add(t);
			return b;
		}

		/// <summary>An input field whose typed text shows in its Text child (returned), as its text component; then the bound handler runs.</summary>
		static Text Typed(Component parent, string name, Action then = null)
		{
			var field = Child<InputField>(parent, name);
			var text = Child<Text>(field, "Text");
			TextChanged[field] = s => { text.text = s; then?.Invoke(); };
			return text;
		}

		/// <summary>A closed panel with the views it holds.</summary>
		static Panel Panel(SceneBuilder b, Component parent, string name, params Type[] views)
		{
			var p = b.Add<Panel>(parent.transform, name, false);
			foreach (var v in views) b.Add(v, p.transform);
			p.gameObject.SetActive(false);
			return p;
		}

		/// <summary>A list whose rows the code puts beside its template: the template is an inactive row in a "List" child.</summary>
		static T Row<T>(SceneBuilder b, Component owner, string field, string name) where T : Component
		{
			var row = b.Add<T>(Child<VerticalLayoutGroup>(owner, "List").transform, name, false);
			row.gameObject.SetActive(false);
			Set(owner, field, row);
			return row;
		}

		/// <summary>The popups (closed), one message box per type (named as MessageBox finds them), the offers' reward prefabs and buy
		/// button, the icons the code looks up by key, and the top layer with its "UI" (where AnimateCrystalls flies); then fills the rest.</summary>
		static void Finish(SceneBuilder b, params Type[] popups)
		{
			foreach (var t in popups) b.Add(t).gameObject.SetActive(false);
			if (b.Get<UiDailyRevenue>() is UiDailyRevenue daily) Row<UiDailyRevenueItem>(b, daily, "_template", "Day");
			foreach (MessageBox.ViewType v in Enum.GetValues(typeof(MessageBox.ViewType)))
			{
				var type = v == MessageBox.ViewType.Investor ? typeof(InvestorMessageBoxView) : v == MessageBox.ViewType.NewRuller ? typeof(NewRullerMessageBoxView) : typeof(MessageBoxView);
				var box = b.Add(type, null, "MessageBox" + v, false);
				if (v == MessageBox.ViewType.DayliReport) Row<DailyTopUserItem>(b, b.Add(typeof(DailyReportUI), box.transform), "Template", "Player");
				if (v == MessageBox.ViewType.Tutorial) box.gameObject.AddComponent<EventTrigger>().triggers.Add(new EventTrigger.Entry());
				if (v == MessageBox.ViewType.Tutorial) Child<RectTransform>(box, "PLACEHOLDER");
				box.gameObject.SetActive(false);
			}
			foreach (var offersView in b.Canvas.GetComponentsInChildren<OffersView>(true))
			{
				var rewardCry = Prefab("rewardCry").AddComponent<Image>();
				Child<Text>(rewardCry, "Amount");
				var rewardTech = Prefab("rewardTech").AddComponent<Image>();
				var mask = Child<RectTransform>(rewardTech, "[Mask]");
				Child<Image>(mask, "Icon");
				Child<Image>(mask, "[GoldenFrame]");
				Child<Text>(rewardTech, "Amount");
				Set(offersView, "_rewardCry", rewardCry);
				Set(offersView, "_rewardTech", rewardTech);
				var buyOffer = Child<Button>(offersView, "buyButton");
				UnityEventTools.AddPersistentListener(buyOffer.onClick, offersView.Buy);
				Set(offersView, "_buyButton", buyOffer);
			}
			var icons = new List<IconHolder.Item>();
			foreach (var id in new[] { "Tap", "TapTutor", "Building", "Mafia", "Autocollect", "SuperAbility", "Resurrection", "Vote" })
				icons.Add(new IconHolder.Item { Key = "Task" + id });
			foreach (var card in Resources.LoadAll<TechCard>("Tech Cards")) icons.Add(new IconHolder.Item { Key = card.ID });
			for (int i = 0; i < 24; i++) icons.Add(new IconHolder.Item { Key = "Law" + i });
			foreach (var icon in icons) icon.Sprite = Resources.Load<Sprite>("Icons/" + icon.Key);
			b.Add<IconHolder>().Items = icons.ToArray();
			Child<RectTransform>(Child<RectTransform>(b.Canvas, "Overlay"), "UI");
			b.Fill();
		}
	}
}
