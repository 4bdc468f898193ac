// The start: the council views, the players' profiles and the profile editors in the city.
using System.Reflection;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The lists the council and profile views fill (an inactive row inside the container the copies go to), the five
		/// voting rows, the law history row with its texts, the resurrection view, the other player's profile panel, the gender
		/// editor, the editors' buttons bound to Apply, and the council toast with its text (awake, so that it closes itself).</summary>
		static void Council(SceneBuilder b, PanelManager panels)
		{
			var rating = b.Get<ConcilRating>();
			var voting = b.Get<ConcilVoting>();
			Set(rating, "_content2", voting.gameObject.AddComponent<CanvasGroup>());
			// Both views switch off the one council toggle (the scene's, or one of their own).
			var toggle = (Toggle)typeof(ConcilRating).GetField("_concilToggle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rating)
				?? Child<AdvancedToggle>(rating, "concilToggle");
			Set(rating, "_concilToggle", toggle);
			Set(voting, "_coucilToggle", toggle);
			// A country row is 400 wide, its bar stretched across it (the code shortens the bar by the share of power missing).
			var country = b.Template<ConcilRatingListItem>("listTemplate");
			((RectTransform) country.transform).sizeDelta = new Vector2(400, 40);
			var bar = Child<RectTransform>(country, "fill");
			(bar.anchorMin, bar.anchorMax, bar.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
			Set(country, "_fill", bar);
			Set(rating, "_listTemplate", country);
			var top = Child<RectTransform>(rating, "topPlayers");
			Set(rating, "_topPlayersContainer", top);
			Set(rating, "_topPlayersTemplate", Row<ConcilRatingTopItem>(b, top, "topTemplate"));
			var items = new ConcilRatingListItem[5];
			for (int i = 0; i < items.Length; i++)
			{
				items[i] = b.Add<ConcilRatingListItem>(voting.transform, "vote" + i, false);
				Set(items[i], "_isVoting", true);
			}
			Set(voting, "_items", items);
			var law = b.Get<ConcilLaw>();
			var history = Child<RectTransform>(law, "groupHistory");
			Set(law, "_groupHistory", history);
			var past = Row<RectTransform>(b, history, "template");
			Set(law, "_template", past);
			Set(law, "_templateDate", Child<Text>(past, "date"));
			Set(law, "_templateName", Child<Text>(past, "name"));
			Set(law, "_templatePower", Child<Text>(past, "power"));
			// The law's vote, shown to the ruler's side: the blue button votes for its light version, the red one for its greedy version.
			var lawVote = Child<RectTransform>(law, "groupVoting");
			Set(law, "_groupVoting", lawVote);
			foreach (var (field, vote) in new (string, UnityAction)[] { ("_btnBlue", law.VoteForLightVersion), ("_btnRed", law.VoteForHardVersion) })
			{
				var button = Child<Button>(lawVote, field.TrimStart('_'));
				UnityEventTools.AddPersistentListener(button.onClick, vote);
				Set(law, field, button);
			}
			Set(b.Get<ConcilTopView>(), "_template", Row<ConcilTopViewItem>(b, b.Get<ConcilTopView>(), "template"));
			// The resurrection view has a panel of its own in the council's, closed with it: the button that opens it (the one the
			// tutorial points at) sits in the rating's content and in the voting's, which show once the council has answered, so the
			// view wakes with the threshold and power worked out from that answer. The power and save buttons and what the view
			// shows when the capital is enough are under _available, what is missing under _notAvailable.
			var rise = b.Get<ConcilRessurection>();
			var councilPanel = panels.transform.Find("[P] Council").GetComponent<Panel>();
			var risePanel = rise.transform.parent.GetComponent<Panel>();
			var closed = new UnityEvent();
			UnityEventTools.AddPersistentListener(closed, risePanel.Hide);
			Set(councilPanel, "_onHide", closed);
			var content = Child<CanvasGroup>(rating, "content");
			Set(rating, "_content", content);
			foreach (var group in new Component[] { content, voting })
				UnityEventTools.AddPersistentListener(Child<Button>(group, "resurrectionButton").onClick, risePanel.Show);
			Set(b.Get<TutorialManager>(), "_resurrectionButton", content.GetComponentInChildren<Button>(true));
			var available = Child<RectTransform>(rise, "available");
			var power = Child<Button>(available, "powerButton");
			UnityEventTools.AddPersistentListener(power.onClick, rise.OnPowerPressed);
			var buy = Child<Button>(available, "buttonBuy");
			UnityEventTools.AddPersistentListener(buy.onClick, rise.BuySaveAndResurrection);
			var notAvailable = Child<RectTransform>(rise, "notAvailable");
			foreach (var (f, v) in new (string, object)[] { ("_available", available), ("_notAvailable", notAvailable), ("_buttonBuy", buy),
				("_availablePower", Child<Text>(available, "availablePower")), ("_availableLamps", Child<Text>(available, "availableLamps")),
				("_saveBuildings", Child<Image>(available, "saveBuildings")), ("_buttonText", Child<Text>(power, "buttonText")),
				("_buyCostText", Child<Text>(buy, "buyCostText")), ("_moneyNeed", Child<Text>(notAvailable, "moneyNeed")) })
				Set(rise, f, v);
			var own = b.Get<ProfileView>();
			Set(own, "_template", Row<ConcilTopViewItem>(b, own, "friend"));
			var otherPanel = b.Add<Panel>(panels.transform, "[P] Profile Other", false);
			var other = b.Add<ProfileView>(otherPanel.transform, "ProfileOther", false);
			otherPanel.gameObject.SetActive(false);
			Set(other, "_isOther", true);
			Set(other, "_template", Row<ConcilTopViewItem>(b, other, "friend"));

			var nick = b.Get<EditPlayerController>();
			var gender = b.Add<EditPlayerController>(panels.transform.Find("[P] Edit Gender"), null, false);
			Set(gender, "_type", EditPlayerController.Type.Gender);
			var sexes = gender.gameObject.AddComponent<ToggleGroup>();
			foreach (var sex in new[] { "_man", "_woman" })
			{
				var choice = Child<Toggle>(gender, sex.TrimStart('_'));
				choice.group = sexes;
				choice.onValueChanged.AddListener(on => gender.Validate());
				Set(gender, sex, choice);
			}
			foreach (var edit in new[] { nick, gender })
			{
				var apply = Child<Button>(edit, "apply");
				apply.onClick.AddListener(edit.Apply);
				Set(edit, "_button", apply);
			}

			var game = b.Get<Game>();
			var toast = game.LawVotingPopup.gameObject;
			toast.AddComponent<CanvasGroup>();
			Set(typeof(Game).GetField("_resources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game), "LawVotingPopupText", Child<Text>(toast.transform, "text"));
			toast.SetActive(true);
		}

		/// <summary>An inactive row in a list container (the code puts its copies beside it).</summary>
		static T Row<T>(SceneBuilder b, Component parent, string name) where T : Component
		{
			var row = b.Add<T>(Child<RectTransform>(parent, "list"), name, false);
			row.gameObject.SetActive(false);
			return row;
		}
	}
}
