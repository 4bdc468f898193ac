// The start: the code that builds each of the game's scenes when it is loaded.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
	public static class Scenes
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
			var b = new SceneBuilder("Canvas", typeof(SoundManager), typeof(IapManager));
			b.OnRoot<ReferencesHolder>();
			b.Add<EventSystem>();
			var game = b.Add<Game>();
			var tap = b.Add<TapReciever>();
			b.Add<BuildingView>(tap.transform);
			var selector = b.Add<BuildingSelector>();
			b.Add<BuildingSelectorViewItem>(selector.transform, "Icon");
			var supers = new GameObject("Supers").transform;
			supers.SetParent(b.Canvas.transform, false);
			foreach (var t in new[] { typeof(FastMoneyAbility), typeof(TurboBuildingAbility), typeof(AutoClickAbility), typeof(BundleChanceAbility), typeof(HandOfMidasAbility) })
			{
				var ability = b.Add(t, supers).gameObject;
				ability.AddComponent<Button>().targetGraphic = ability.AddComponent<Image>();
			}
			foreach (var t in new[] { typeof(StatsView), typeof(BuildingUpgradeView), typeof(ServerConnection), typeof(SocialLink),
				typeof(LoginController), typeof(TutorialManager), typeof(TapOnScreenController), typeof(ChangeBackground), typeof(AchievementsManager),
				typeof(IconHolder), typeof(AnimateCrystalls), typeof(MainCharacterAnimationController), typeof(PassiveRevenuePopup),
				typeof(PvpUiNotificationManager), typeof(ImmersiveView), typeof(EarlyCollectView), typeof(Investor) })
				b.Add(t);
			var pvpNote = b.Add<PvpUiNotificationSimple>();
			var bossWindow = new GameObject("BossWindow");
			bossWindow.transform.SetParent(b.Canvas.transform, false);
			b.Add<Boss>(bossWindow.transform);
			bossWindow.SetActive(false);
			foreach (var t in new[] { typeof(Fireman), typeof(BuyTutor), typeof(ChestController), typeof(TechUpgradePopup), typeof(UiDailyRevenue),
				typeof(RessurectionAnim), typeof(CrystallPopup), typeof(DraggableConsoleController) })
				b.Add(t).gameObject.SetActive(false);

			// The panels (closed) under PanelManager, with the views they hold.
			var panels = b.Add<PanelManager>();
			Panel P(string name, params System.Type[] views)
			{
				var p = b.Add<Panel>(panels.transform, name, false);
				foreach (var v in views) b.Add(v, p.transform);
				p.gameObject.SetActive(false);
				return p;
			}
			var upgrades = P("[P] Upgrades", typeof(PlayerUpgradesView));
			var shop = P("[P] Shop", typeof(CardsShop), typeof(OfferWallShow));
			var lab = P("[P] Lab", typeof(TechCardManager), typeof(CardsListAll), typeof(CardsLink));
			var council = P("[P] Council", typeof(ConcilRating), typeof(ConcilVoting), typeof(ConcilLaw), typeof(ConcilRessurection), typeof(ConcilTopView), typeof(ConcilWin));
			P("[P] Tasks", typeof(TasksManager), typeof(AchievementsView));
			P("[P] Statistics", typeof(StatisticsView));
			P("[P] Settings", typeof(SettingsPanel), typeof(ChangeUiLanguage));
			P("[P] Edit Player", typeof(EditPlayerController));
			P("[P] Edit Gender");
			P("[P] Profile", typeof(ProfileView));
			P("[P] Offers", typeof(OffersView));
			var offersRevenue = P("[P] Offers Revenue", typeof(OffersRevenueView));
			var progress = P("[P] Progress", typeof(ProgressAlert));
			var rate = P("[P] Rate", typeof(RateView));
			var wait = P("[P] Wait");
			P("[P] Card", typeof(CardPreview));
			P("[P] Bug Report", typeof(BugReportView));
			P("[P] Cheats", typeof(Cheats));

			// One message box per type, named as MessageBox finds them.
			foreach (MessageBox.ViewType v in System.Enum.GetValues(typeof(MessageBox.ViewType)))
			{
				var type = v == MessageBox.ViewType.Investor ? typeof(InvestorMessageBoxView) : v == MessageBox.ViewType.NewRuller ? typeof(NewRullerMessageBoxView) : typeof(MessageBoxView);
				var box = b.Add(type, null, "MessageBox" + v, false);
				if (v == MessageBox.ViewType.DayliReport) b.Add(typeof(DailyReportUI), box.transform);
				if (v == MessageBox.ViewType.Tutorial) box.gameObject.AddComponent<EventTrigger>().triggers.Add(new EventTrigger.Entry());
				box.gameObject.SetActive(false);
			}

			var tutor = b.Get<TutorialManager>();
			// What the code finds next to or above a referenced object.
			var stats = b.Get<StatsView>();
			Set(stats, "_war", Child<Text>(Child<Image>(stats, "War"), "war"));
			var character = b.Get<MainCharacterAnimationController>();
			character.gameObject.AddComponent<SkeletonGraphic>();
			var massive = Child<RectTransform>(character, "massiveRect");
			Child<RectTransform>(massive, "Target");
			Set(character, "_massiveRect", massive);
			Set(character, "_animsIdle", new[] { "idle" });
			Set(character, "_animGold", new[] { "catch_gold" });
			b.Get<ChangeBackground>().gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>("bg_original");
			var initDialog = new GameObject("InitDialog");
			initDialog.transform.SetParent(tutor.transform, false);
			var initButton = Child<Button>(initDialog.transform, "InitDialogButton");
			Set(tutor, "_initDialog", initDialog);
			Set(tutor, "_initDialogButtonText", Child<Text>(initButton, "initDialogButtonText").gameObject);
			Set(tutor, "_initDialogSpinner", Child<RectTransform>(initButton, "initDialogSpinner"));
			var nickname = Child<InputField>(initDialog.transform, "nicknameStep0");
			TextChanged[nickname] = initButton.gameObject.AddComponent<ValidatePlayerName>().Validate;
			var edit = b.Get<EditPlayerController>();
			var editInput = Child<InputField>(edit, "input");
			Set(edit, "_input", editInput);
			TextChanged[editInput] = edit.Validate;
			Set(tutor, "_nicknameStep0", nickname);
			Set(game, "_nicknameStep0", nickname);
			Set(tutor, "_countryDropdown", Child<Dropdown>(initDialog.transform, "countryDropdown"));
			Set(panels, "_initialDialog", initDialog);
			initDialog.SetActive(false);

			// Templates and arrays the code copies or indexes.
			foreach (var view in new Component[] { b.Get<PlayerUpgradesView>(), b.Get<TechCardManager>() })
			{
				var row = b.Template<PlayerUpgradeItem>("template", true);
				Set(row, "_popupText", Child<Text>(Child<Image>(row, "popupText"), "Text").transform.parent);
				Set(view, "_template", row);
				Set(view, "_separatorTemplate", b.Template<BottonPanelSeparator>("separatorTemplate"));
			}
			Set(b.Get<StatisticsView>(), "_superabilityCount", Many<Text>(b.Get<StatisticsView>(), "superabilityCount", 5));
			var cardsShop = b.Get<CardsShop>();
			var offers = new CardsShop.CardOffer[4];
			for (int i = 0; i < offers.Length; i++)
			{
				var o = Child<Image>(cardsShop, "Offer" + i);
				offers[i] = new CardsShop.CardOffer { GetPrice = b.Add<CardsShopItemPrice>(o.transform, "Price", false), Icon = Child<Image>(o, "Icon"),
					Price = Child<Text>(o, "PriceText"), Bkg = o, ButtonBkg = Child<Image>(o, "ButtonBkg") };
			}
			Set(cardsShop, "_offers", offers);
			var offersView = b.Get<OffersView>();
			var rewardCry = Prefab("rewardCry").AddComponent<Image>();
			Child<Text>(rewardCry, "Amount");
			var rewardTech = Prefab("rewardTech").AddComponent<Image>();
			var mask = Child<RectTransform>(rewardTech, "[Mask]");
			Child<Image>(mask, "Icon");
			Child<Image>(mask, "[GoldenFrame]");
			Child<Text>(rewardTech, "Amount");
			Set(offersView, "_rewardCry", rewardCry);
			Set(offersView, "_rewardTech", rewardTech);
			// The icons the code looks up by key: tasks, tech cards, laws.
			var icons = new List<IconHolder.Item>();
			foreach (var id in new[] { "Tap", "TapTutor", "Building", "Mafia", "Autocollect", "SuperAbility", "Resurrection", "Vote" })
				icons.Add(new IconHolder.Item { Key = "Task" + id });
			foreach (var card in Resources.LoadAll<TechCard>("Tech Cards")) icons.Add(new IconHolder.Item { Key = card.ID });
			for (int i = 0; i < 24; i++) icons.Add(new IconHolder.Item { Key = "Law" + i });
			foreach (var icon in icons) icon.Sprite = Resources.Load<Sprite>("Icons/" + icon.Key);
			b.Get<IconHolder>().Items = icons.ToArray();

			// Game's prefabs (the pool copies them) and effects (inactive until shown).
			Transform Effect(string name, params System.Type[] types)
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
			Set(game, "_rate", rate);
			Set(panels, "_wait", wait);
			Set(b.Get<PvpUiNotificationManager>(), "_notification", pvpNote);
			Set(b.Get<OffersRevenueView>(), "_panel", offersRevenue);
			Set(b.Get<ProgressAlert>(), "_panel", progress);
			Set(tutor, "_shoPanel", shop);
			Set(tutor, "_councilPanel", council);
			Set(tutor, "_labPanel", lab);
			Set(tutor, "_upgradesPanel", upgrades);
			b.Fill();
		}

		static void Map()
		{
		}

		static void Moon()
		{
		}
	}
}
