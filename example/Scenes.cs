// The start: the code that builds each of the game's scenes when it is loaded.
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
			Set(tutor, "_nicknameStep0", nickname);
			Set(game, "_nicknameStep0", nickname);
			Set(tutor, "_countryDropdown", Child<Dropdown>(initDialog.transform, "countryDropdown"));
			Set(panels, "_initialDialog", initDialog);
			initDialog.SetActive(false);

			// Game's prefabs (inactive templates the pool copies) and effects.
			Transform Prefab(string name, params System.Type[] types)
			{
				var go = new GameObject(name, types);
				go.transform.SetParent(game.transform, false);
				go.SetActive(false);
				return go.transform;
			}
			var gold = Prefab("BucksGoldRain", typeof(SkeletonGraphic), typeof(DropItem));
			Set(gold.GetComponent<DropItem>(), "_isGold", true);
			Set(gold.GetComponent<DropItem>(), "_animIdle", new[] { "gold_loop", "gold_land", "gold2_loop", "gold2_land" });
			var bucks = Prefab("Bucks", typeof(DropItem));
			var bundle = Prefab("BucksBundle", typeof(DropItem));
			Set(bucks.GetComponent<DropItem>(), "_isBuks", true);
			Set(bundle.GetComponent<DropItem>(), "_isBuks", true);
			Set(game, "_resources", new Game.Resources
			{
				Bucks = bucks, BucksBundle = bundle, BucksGoldRain = gold,
				FlyingoffMoney = Prefab("FlyingoffMoney", typeof(Text), typeof(FlyingOffMoney)),
				CashExplosion = Prefab("CashExplosion"), CashExplosionCollect = Prefab("CashExplosionCollect"),
				GoodDeal = Prefab("GoodDeal", typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>(),
				Workaholic = Prefab("Workaholic", typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>(),
				BuildingLock = Prefab("BuildingLock", typeof(SpriteRenderer)).gameObject,
				LawVotingPopup = Prefab("LawVotingPopup", typeof(DisableTimer)).GetComponent<DisableTimer>(),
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
