/*
 * Tracks one achievement's progress toward its next star, up to five, and pays crystals when a
 * star is claimed. Each instance reads its star count from a shared save-data slot: the Type
 * value, plus the id for super-ability achievements. It compares a current value against the
 * target for that star from AchievementInfoProvider, and asks AchievementsManager to recheck
 * availability when a star becomes claimable. Counter types compare ints, while Capital and
 * BuildingRPS compare FastBigNumber values. BuyNext repeats the availability test itself, then
 * adds a star, resets the counter, credits crystals and saves.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BigNumber;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Achievement
{
	/// <summary>
	/// Values double as save-slot and sprite indexes; the gap between SuperAbility (7) and
	/// AttacksCount (12) holds the super-ability ids, e.g. id 3 uses slot 10.
	/// </summary>
	public enum Type
	{
		TapCount 		= 0,
		Capital 		= 1,
		BuildingRPS 	= 2,
		InvestorBonus 	= 3,
		TechCards 		= 4,
		GameRestart 	= 5,
		Votes 			= 6,
		SuperAbility 	= 7,
		AttacksCount 	= 12
	}

	/// <summary>
	/// Shared by all instances: the last building RPS computed while a Game instance existed,
	/// returned by CurrentValueBig when Game.Instance is null.
	/// </summary>
	private static FastBigNumber _cachedBuildingRPS;
	
	private      Type _type;
	private      int  _id;
	
	// данные для конкретного достижения
	private AchievementInfoProvider _info;
	
	//состояние достижений
	private int _idx;

	/// <summary>
	/// The second provider argument is true only for Capital and BuildingRPS, the two types with
	/// big-number targets. The closing Process call signals the manager at once if a star is
	/// already claimable.
	/// </summary>
	public Achievement(Type listenType)
	{
		_type = listenType;
		_id = 0;
		_idx = (int)_type;

		var path = $"Achievements/{_type}";
		_info = new AchievementInfoProvider(path, _type == Type.BuildingRPS ||	_type == Type.Capital);
		
		Process(_type);
	}

	/// <summary>
	/// Super-ability achievement for one ability id, stored at slot 7 plus id and loading its data
	/// from a path suffixed with the id, e.g. SuperAbility_2.
	/// </summary>
	public Achievement(int id)
	{
		_type = Type.SuperAbility;
		_id = id;

		_idx = (int)_type + _id;

		var path = $"Achievements/{_type}_{_id}";
		_info = new AchievementInfoProvider(path, false);
		
		Process(_id);
	}


	protected Storage.Data SaveData
	{
		get { return Game.Storage.SaveData; }
	}

	public Type AchievementType => _type;

	/// <summary>
	/// Stars run from 0 to 5; this is the same slot BuyNext increments through _idx, since _id is 0
	/// for non-super types.
	/// </summary>
	public int Stars
	{
		get
		{
			return SaveData.Achievements[(int) _type + _id];
		}
	}

	/// <summary>
	/// Builds the description path the same way the constructors build the data path, with
	/// /Description appended.
	/// </summary>
	public string Text
	{
		get
		{
			if (_type == Type.SuperAbility)
				return $"Achievements/SuperAbility_{_id}/Description";

			return $"Achievements/{_type}/Description";
		}
	}

	public int Revenue
	{
		get
		{
			// -1 marks a maxed achievement.
			if (Stars == 5) return -1;
			return _info.GetRevenue(Stars);
		}
	}

	/// <summary>
	/// The sprite index follows the save-slot scheme: the type value, plus the id for super
	/// abilities.
	/// </summary>
	public Sprite Icon
	{
		get
		{
			var idx = 0;

			if (_type == Type.SuperAbility)
			{
				idx = (int)Type.SuperAbility + _id;
			}
			else
			{
				idx = (int)_type;
			}

			return AchievementsManager.Instance.Sprites[idx];
		}
	}

	/// <summary>
	/// Counter for the int-based types; Capital and BuildingRPS fall to 0 here and use
	/// CurrentValueBig instead.
	/// </summary>
	public int CurrentValueInt
	{
		get
		{
			var data = SaveData;

			switch (_type)
			{
				case Type.TapCount:
					return data.Statistics.AchievementTapCount;
				
				case Type.InvestorBonus:
					return data.Statistics.AchievementInvestorBonusCount;
				
				case Type.GameRestart:
					return data.Statistics.AchievementGameRestartCount;
				
				case Type.Votes:
					return data.Statistics.AchievementVotesCount;
				
				case Type.AttacksCount:
					return data.Statistics.AchievementAttacksCount;
				
				case Type.SuperAbility:
					return data.Statistics.AchievementSuperAbilityUsageCount[_id];
				
				case Type.TechCards:
					return data.AvailableTechCards.Count;
				
				default:
					return 0;
			}
		}
	}
	
	public FastBigNumber CurrentValueBig
	{
		get
		{
			var data = SaveData;
			
			switch (_type)
			{
				case Type.Capital:
					return data.Capital;

				case Type.BuildingRPS:
					FastBigNumber val = 0;
					// While the game runs, building RPS is recomputed and cached; without a Game
					// instance the cached value is returned, or 0 if none was ever computed.
					if (Game.Instance != null)
					{
						Game.AllBuildingRPS(out val, true);
						_cachedBuildingRPS = new FastBigNumber(val);
					}
					else if (_cachedBuildingRPS != null)
					{
						val = new FastBigNumber(_cachedBuildingRPS);
					}
					else
					{
						val = 0;
					}

					return val;

				default:
					return 0;
			}
		}
	}
	
	/// <summary>
	/// Math.Min keeps the star index at most 4, so a maxed achievement still reads its last target,
	/// e.g. Stars 5 reads index 4.
	/// </summary>
	public int TargetValueInt
	{
		get
		{
			switch (_type)
			{
				case Type.TapCount:
				case Type.InvestorBonus:
				case Type.TechCards:
				case Type.GameRestart:
				case Type.Votes:
				case Type.SuperAbility:
				case Type.AttacksCount:
					return _info.GetIntTarget(Math.Min(Stars, 4));

				default:
					return 0;
			}
		}
	}
	
	/// <summary>
	/// Big-number counterpart of TargetValueInt, with the same clamping of the star index.
	/// </summary>
	public FastBigNumber TargetValueBig
	{
		get
		{
			switch (_type)
			{
				case Type.Capital:
				case Type.BuildingRPS:
					return _info.GetBigTarget(Math.Min(Stars, 4));
				
				default:
					return 0;
			}
		}
	}

	/// <summary>
	/// True only when fewer than five stars are held and the current value has reached the target
	/// for the next one.
	/// </summary>
	public bool IsNextAvailable()
	{
		switch (_type)
		{
			case Type.TapCount:
			case Type.InvestorBonus:
			case Type.TechCards:
			case Type.GameRestart:
			case Type.Votes:
			case Type.SuperAbility:
			case Type.AttacksCount:
				if (Stars == 5) break;

				if (CurrentValueInt >= TargetValueInt)
					return true;
				break;

			case Type.Capital:
			case Type.BuildingRPS:
				if (Stars == 5) break;

				if (CurrentValueBig >= TargetValueBig)
					return true;
				break;
		}
		
		return false;
	}
	
	
	

	public void BuyNext()
	{
		// Nothing is claimed while the next star is not reached, nor on a maxed achievement.
		if (!IsNextAvailable()) return;
		var data = SaveData;
		// The reward of the star being claimed, read before the star count moves on.
		var revenue = (uint) Revenue;
		
		switch (_type)
		{
			case Type.TapCount:
			case Type.InvestorBonus:
			case Type.TechCards:
			case Type.GameRestart:
			case Type.Votes:
			case Type.SuperAbility:
			case Type.AttacksCount:
				if (Stars == 5) break;

				if (CurrentValueInt >= TargetValueInt)
				{
					data.Achievements[_idx] += 1;
				}
				break;

			case Type.Capital:
			case Type.BuildingRPS:
				if (Stars == 5) break;

				if (CurrentValueBig >= TargetValueBig)
				{
					data.Achievements[_idx] += 1;
				}
				break;
		}
		
		// The counter starts over for the next star.
		switch (_type)
		{
			// Only the stored counters are zeroed; TechCards, Capital and BuildingRPS are read
			// from live state and have no case here.
			case Type.TapCount:
				data.Statistics.AchievementTapCount=0;
				break;
			
			case Type.InvestorBonus:
				data.Statistics.AchievementInvestorBonusCount=0;
				break;
			
			case Type.GameRestart:
				data.Statistics.AchievementGameRestartCount=0;
				break;
			
			case Type.Votes:
				data.Statistics.AchievementVotesCount=0;
				break;
			
			case Type.AttacksCount:
				data.Statistics.AchievementAttacksCount=0;
				break;
			
			case Type.SuperAbility:
				data.Statistics.AchievementSuperAbilityUsageCount[_id]=0;
				break;
		}

		// A positive reward is credited, saved and followed by a recheck of every achievement;
		// zero is only logged with a stack trace.
		if (revenue > 0)
		{
			Game.Storage.Crystals += revenue;
			EventManager.OnCrystalsChanged();
			
			Game.Storage.Save(false);
			
			// проверить "доступность остальных достиженй
			AchievementsManager.Instance.CheckAvailability();
		}
		else
		{
			Logger.LogStackTrace();
			Logger.Warn("Achievement Revenue: '{0}', type: {1}, s: {2}", revenue, _type, Stars);
			ServerApi.DebugLog(Logger.LogStackTrace());
		}
	}
	
	/// <summary>
	/// Super abilities are ignored here because the id overload handles them.
	/// </summary>
	public void Process(Type type)
	{
		if (_type != type || type == Type.SuperAbility)
			return;

		if (IsNextAvailable())
		{
			AchievementsManager.Instance.CheckAvailability();
		}
	}
	
	/// <summary>
	/// Reacts only when this is the super-ability achievement for the given id.
	/// </summary>
	public void Process(int id)
	{
		if (_type != Type.SuperAbility || _id != id)
			return;
		
		if (IsNextAvailable())
		{
			AchievementsManager.Instance.CheckAvailability();
		}
	}
}
