/*
 * Plays the game through the City harness, which runs command strings such as "tap", "wait N" and
 * "call Object.Method args" and returns a text dump of visible "path: text" lines. The tests then
 * assert on that dump, on the save and on the fake server. They cover the HUD values, the
 * first-run dialog with the tutorial's step counter, a tutorial box handed between lessons, and
 * how panels and message boxes behave. Each test builds its own City inside using, so the instance
 * is disposed at the end.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J17-J19: the HUD, the first-run dialog and tutorial, panels and message boxes (through <see cref="City"/>).</summary>
public class HudTutorialTests
{
	/// <summary>
	/// The power bar is measured by the width of its fill, read as a number from the RectTransform
	/// rather than from the screen text.
	/// </summary>
	static float PowerBar => City.Find<RectTransform>("powerFill").sizeDelta.x;

	[Fact]
	public void J17_TheHudFollowsMoneyCrystalsLevelPowerAndTheX2Timer()
	{
		using var p = new City();
		p.SignUp().Do("tap", "wait 1", "call buyButton.OnPointerClick", "call Investor.Show DoubleRevenue", "call MessageBoxInvestor.Close 1",
			"call Investor.Show Crystalls", "call MessageBoxInvestor.Close 2", "wait 1");
		var screen = p.Screen();
		Assert.Contains("StatsView/balance: $5.00K", screen);
		Assert.Contains("StatsView/rps: $40/s", screen);
		Assert.Contains("StatsView/crystalsHeader: 26", screen);
		Assert.Contains("StatsView/investorX2Timer: 03:59:", screen);
		// With only the starting capital the power bar is still empty.
		Assert.Equal(0f, PowerBar);

		// A capital of $30T fills the bar to a width of 276 after the next tap.
		p.Cheat("SetBalance 30000000000000").Do("wait 2", "tap");
		screen = p.Screen();
		Assert.Contains("StatsView/capitalCur: $30.00T", screen);
		Assert.Equal(276f, PowerBar);

		// Resurrecting spends the capital: the bar empties again, the power and level appear, and
		// the x2 timer is gone from the HUD.
		p.Do("call coucilButton.set_isOn true", "wait 3", "call resurrectionButton.OnPointerClick", "call powerButton.OnPointerClick", "wait 12");
		screen = p.Screen();
		Assert.Contains("StatsView/crystals: Lvl 1", screen);
		Assert.Contains("StatsView/powerPoints: 6", screen);
		Assert.Contains("StatsView/rpc: $1/tap", screen);
		Assert.DoesNotContain("investorX2Timer", screen);
		Assert.Equal(0f, PowerBar);
		// The war line first counts down to the vote in red; once the server starts voting, it
		// counts down to the end in green.
		Assert.Contains("StatsView/War/war: Voting in <color=red>", screen);
		p.Server.StartVoting(); // the next council answer comes in 300 s
		Assert.Contains("StatsView/War/war: Voting ends in <color=green>", p.Run("wait 300", "screen"));
	}

	[Fact]
	public void J18_TheFirstRunDialogSignsUpAndTheTutorialWalksItsSteps()
	{
		// The system language is a process-wide static, so it is saved here and put back in
		// finally, or later tests would run in German.
		var language = Application.systemLanguage;
		Application.systemLanguage = SystemLanguage.German;
		try
		{
			using var p = new City();
			var dropdown = City.Find<Dropdown>("countryDropdown");
			// The country dropdown is preselected from the system language.
			Assert.Equal("Germany", dropdown.options[dropdown.value].text);
			// The name "Al" is refused: the button turns off and the server gets no profile.
			p.Do("type nicknameStep0 Al", "call InitDialogButton.OnPointerClick", "wait 2");
			Assert.False(City.Find<Button>("InitDialogButton").interactable);
			Assert.DoesNotContain(p.Server.Profiles, x => x.Name == "Al");

			// The accepted sign-up sends the country code to the server and stores the name,
			// country, gender and tutorial step 1 in the save.
			p.Do("type nicknameStep0 Alice", "call TutorialManager.SetGenderWoman true", "call InitDialogButton.OnPointerClick", "wait 3");
			var profile = p.Server.Profiles.Single(x => x.Name == "Alice");
			Assert.Equal("DE", profile.Country);
			Assert.Equal(("Alice", "DE", Storage.Data.PlayerGenderAndRace.Woman, 1),
				(City.Save.PlayerName, City.Save.CountryCode, City.Save.PlayerType, City.Save.Statistics.TutorialStep));

			p.Do("tap", "wait 1");
			Assert.Contains("Open the upgrades", p.Screen());
			p.Do("call tapUpgradesButton.set_isOn true", "wait 2");
			Assert.Contains("Upgrade your tap", p.Screen());
			// Buying the tap upgrade raises the tap level to 2 and moves the tutorial to step 3.
			p.Do("call \"[B] Buy\".OnPointerClick", "wait 14");
			Assert.Equal((2u, 3), (City.Save.TapLevel, City.Save.Statistics.TutorialStep));
			p.Do("tap", "wait 3");
			Assert.Contains("Now buy your first building", p.Screen());
			p.Do("call buyButton.OnPointerClick", "wait 3");
			// The first building at level 1 moves the tutorial to step 5.
			Assert.Equal((1, 5), (Game.Instance.BuildingInfos[0].Level, City.Save.Statistics.TutorialStep));
			// The immersive view (its button shows from step 5) switched off and on again leaves the lesson done.
			Assert.DoesNotContain("Now buy your first building", p.Run("call ImmersiveView.Toogle", "wait 2", "call ImmersiveView.Toogle", "wait 2", "screen"));
			Assert.Equal(5, City.Save.Statistics.TutorialStep);

			string log = "";
			// Collects exceptions and DOTween messages raised by the rest of the tutorial; the
			// collected text must still be empty at the end.
			Application.LogCallback hook = (c, s, t) => log += t == LogType.Exception || c.StartsWith("DOTween") ? c + "\n" : "";
			Application.logMessageReceived += hook;
			p.Do("call smallTutor.OnPointerClick", "wait 2");
			Assert.True(City.Find<Panel>("[P] Upgrades").IsVisible);
			Assert.True(TutorialManager.BuyTutorSequence.IsPlaying());
			// The tap upgrade to level 32 turns the small tutor to the building (it shakes, then the task mark flies from its mark).
			Game.Storage.TapLevel = 31;
			Assert.Contains("smallTutor/smallTutorText: Raise the building to level 25", p.Run("call \"[B] Buy\".OnPointerClick", "wait 3", "screen"));

			// Runs the given commands followed by "screen" and returns the dump.
			string Step(params string[] lines) => p.Run(lines.Append("screen").ToArray());
			// $5M of capital and a tap bring up the laboratory lesson with its 10 crystals.
			Assert.Contains("Here are 10 crystals. Open the laboratory.", p.Cheat("SetBalance 5000000").Run("tap", "wait 2", "screen"));
			Assert.Contains("MessageBoxTutorial/message: Buy the ability.", Step("call labButton.set_isOn true", "wait 3"));
			Assert.Contains("Get 70 crystals", Step("call \"Canvas/template(Clone)/[B] Buy\".OnPointerClick", "wait 45"));
			var screen = Step("call labButton.set_isOn true", "wait 3");
			Assert.Contains("Get 70 crystals", screen);
			Assert.Contains("Canvas/ResetTimers/title: Reset timers", screen);
			// Step 8 holds 95 crystals; buying the timer reset drops this to 15, so that purchase
			// costs 80 crystals.
			Assert.Equal((8, 95u), (City.Save.Statistics.TutorialStep, Game.Storage.Crystals));
			p.Do("call Canvas/ResetTimers/Buy.OnPointerClick", "wait 2");
			Assert.Equal((9, 15u), (City.Save.Statistics.TutorialStep, Game.Storage.Crystals));
			Assert.Contains("Open the battle map.", p.Cheat("SetBalance 30000000000000").Run("tap", "wait 2", "screen"));
			Assert.Contains("Open the council.", Step("wait 10", "tap", "wait 2"));
			Assert.Contains("Resurrect to gain power and tech cards.", Step("call coucilButton.set_isOn true", "wait 3"));
			Assert.Equal(10, City.Save.Statistics.TutorialStep);
			// The box closed by a tap on its background after seven seconds takes the hand away too.
			p.Do("wait 8", "call MessageBoxTutorial.OnPointerClick", "wait 1", "call content/resurrectionButton.OnPointerClick", "wait 1");
			// The resurrection button still works after the box took its hand away, so its panel
			// opens.
			Assert.True(City.Find<Panel>("[P] Resurrection").IsVisible);
			// The hook is removed before the assertion, so logs from later tests are not
			// collected.
			Application.logMessageReceived -= hook;
			Assert.Equal("", log);
		}
		finally
		{
			Application.systemLanguage = language;
		}
	}

	[Fact]
	public void TheResurrectionHintTakenByItsHandLeavesTheMoonLessonsBoxToItsOwnTaps()
	{
		using var p = new City();
		// keepTutorial leaves the tutorial running, so the step can be set straight to 9 with the
		// PvP map lesson marked done, which skips ahead to the council lesson.
		p.SignUp(keepTutorial: true);
		(City.Save.Statistics.TutorialStep, City.Save.Statistics.TutorialPvpMap) = (9, true);
		p.Cheat("SetBalance 30000000000000").Do("tap", "wait 2", "call coucilButton.set_isOn true", "wait 3");
		Assert.Equal(10, City.Save.Statistics.TutorialStep);
		p.Do("call resurrectionButton.OnPointerClick", "wait 1", "call powerButton.OnPointerClick", "wait 12");
		// Taps the chest until it closes, at most ten times, so a chest that stays open cannot
		// hang the test.
		for (int i = 0; i < 10 && ChestController.Instance.gameObject.activeSelf; i++) p.Do("call ChestController.OnTap", "wait 2");
		p.Do("wait 3");
		// The moon lesson's box (the same tutorial box) is left to its own taps.
		Assert.Contains("MessageBoxTutorial/message: Fly to your moon base.", p.Run("call MessageBoxTutorial.OnPointerClick", "wait 1", "screen"));
	}

	[Fact]
	public void J19_PanelsToggleAndCloseEachOtherAndMessageBoxButtonsReachTheirAction()
	{
		using var p = new City();
		p.SignUp().Do("call shopButton.set_isOn true", "wait 1");
		// Finds panels including inactive ones; this local function hides the Panel type, hence
		// global::Panel below.
		Panel Panel(string name) => Object.FindObjectOfType<PanelManager>().GetComponentsInChildren<Panel>(true).Single(x => x.name == name);
		Assert.True(Panel("[P] Shop").IsVisible);
		p.Do("call tapUpgradesButton.set_isOn true", "wait 1");
		// Opening one panel from its toggle closes the panel that was open.
		Assert.True(Panel("[P] Upgrades").IsVisible && !Panel("[P] Shop").IsVisible);
		p.Do("call tapUpgradesButton.set_isOn false", "wait 1");
		Assert.False(PanelManager.IsAnyVisible);
		// A panel shown through the manager hides again through its own Toogle.
		p.Do("call PanelManager.ShowPanel \"[P] Statistics\"", "wait 1", "call \"[P] Statistics\".Toogle", "wait 1");
		Assert.False(Panel("[P] Statistics").IsVisible);

		var waited = 0;
		// The callback has run exactly once by the time the wait panel is hidden.
		PanelManager.WaitPanel(true, () => waited++);
		p.Do("wait 1");
		Assert.True(Panel("[P] Wait").IsVisible);
		p.Do("call PanelManager.WaitPanel false", "wait 1");
		Assert.False(Panel("[P] Wait").IsVisible);
		Assert.Equal(1, waited);
		// A fading wait overlay shown again while it fades out stays shown.
		typeof(Panel).GetField("_animation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Panel("[P] Wait"), global::Panel.AnimationType.Fade);
		// Forces the fade animation through the private field, so that the hide and the next show
		// overlap during the fade-out.
		PanelManager.WaitPanel(true);
		p.Do("wait 1");
		PanelManager.WaitPanel(false);
		// Showing the panel again right after hiding it, while the fade-out runs, must leave it
		// active and visible.
		PanelManager.WaitPanel(true);
		p.Do("wait 1");
		Assert.True(Panel("[P] Wait").gameObject.activeSelf && Panel("[P] Wait").IsVisible);
		p.Do("call PanelManager.WaitPanel false", "wait 1");
		// A panel that is on when its manager starts counts as open, so its toggle hides it.
		Panel("[P] Settings").gameObject.SetActive(true);
		Panel("[P] Settings").Init();
		Assert.True(Panel("[P] Settings").IsVisible);
		p.Do("call \"[P] Settings\".Toogle", "wait 1");
		// The toggle deactivates the object, not only its visibility flag.
		Assert.False(Panel("[P] Settings").gameObject.activeSelf);

		p.Do("call Investor.Show Crystalls");
		var screen = p.Screen();
		Assert.Contains("MessageBoxInvestor/title: Investor", screen);
		Assert.Contains("MessageBoxInvestor/b2Text: Take it free", screen);
		// Button 2 is the free option: it grants the crystals, counts one investor bonus and
		// leaves no box open.
		p.Do("call MessageBoxInvestor.Close 2", "wait 1");
		Assert.Equal(26u, City.Save.Crystals);
		Assert.Equal(1, City.Save.Statistics.InvestorBonusCount);
		Assert.False(MessageBox.AnyMessageActive);
	}
}
