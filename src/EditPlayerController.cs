/*
 * A paid edit panel for either the nickname or the gender, chosen by _type. OnEnable shows the
 * cost and loads the saved value. Each Validate overload enables the button only when the value
 * differs from the saved one and the crystals cover EditPlayerCost. Apply deducts the cost, stores
 * the value and saves. It then raises the profile-updated event and hides the enclosing Panel.
 */
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class EditPlayerController : MonoBehaviour
{
	public enum Type
	{
		Nickname,
		Gender
	}

	[SerializeField]
	private Type _type;

	[SerializeField]
	private Text _cost;

	[SerializeField]
	private Button _button;

	[SerializeField]
	private InputField _input;

	[SerializeField]
	private Toggle _man;

	[SerializeField]
	private Toggle _woman;

	private void OnEnable()
	{
		int editPlayerCost = Game.Storage.Defaults.EditPlayerCost;
		_cost.text = editPlayerCost.ToString();
		if (_type == Type.Nickname)
		{
			_input.text = Game.Storage.SaveData.PlayerName;
			Validate(_input.text);
		}
		else
		{
			// Any saved type other than Man is shown as Woman.
			if (Game.Storage.SaveData.PlayerType == Storage.Data.PlayerGenderAndRace.Man)
			{
				_woman.isOn = false;
				_man.isOn = true;
			}
			else
			{
				_man.isOn = false;
				_woman.isOn = true;
			}
			Validate();
		}
	}

	[UsedImplicitly]
	public void Validate(string text)
	{
		// Enabled only for a valid name that differs from the saved one and that the player can
		// pay for. With a cost of 100 and 80 crystals it stays off.
		_button.interactable = (ValidatePlayerName.ValidateName(text) && !(text == Game.Storage.SaveData.PlayerName) && Game.Storage.Defaults.EditPlayerCost <= Game.Storage.Crystals);
	}

	[UsedImplicitly]
	public void Validate()
	{
		Storage.Data.PlayerGenderAndRace playerGenderAndRace;
		if (_man.isOn)
		{
			playerGenderAndRace = Storage.Data.PlayerGenderAndRace.Man;
		}
		else
		{
			playerGenderAndRace = Storage.Data.PlayerGenderAndRace.Woman;
		}
		// The gender check follows the same rule: the choice must differ from the saved one, and
		// the cost must be covered.
		_button.interactable = (playerGenderAndRace != Game.Storage.SaveData.PlayerType && Game.Storage.Defaults.EditPlayerCost <= Game.Storage.Crystals);
	}

	[UsedImplicitly]
	public void Apply()
	{
		// Apply does not recheck the balance; it relies on Validate having disabled the button
		// when crystals are short.
		Game.Storage.Crystals -= (uint)Game.Storage.Defaults.EditPlayerCost;
		if (_type == Type.Nickname)
		{
			Game.Storage.SaveData.PlayerName = _input.text;
		}
		else if (_man.isOn)
		{
			Game.Storage.SaveData.PlayerType = Storage.Data.PlayerGenderAndRace.Man;
		}
		else
		{
			Game.Storage.SaveData.PlayerType = Storage.Data.PlayerGenderAndRace.Woman;
		}
		Game.Storage.Save(true);
		EventManager.OnProfileUpdated();
		GetComponentInParent<Panel>().Hide();
	}
}
