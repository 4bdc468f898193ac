/*
 * Converts a Storage.Data save to a compact JSON object with short keys and back. Write emits
 * fields in a fixed order, adds newer fields only when the requested format version is high
 * enough, and stores big numbers and most timestamps as strings. Read walks the JSON token by
 * token. It keeps the latest property name and the name of the enclosing array or object, and
 * routes each value by those two. Objects H, N and J are consumed inline, and the building map is
 * read by ParseBuildingStates. Read takes no version and only consults the "ver" value it has
 * already read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace CustomSerialization {
	/// <summary>
	/// Holds only static methods and keeps no state between calls, so Write and Read can be called
	/// independently.
	/// </summary>
	public class Writer {
		/// <summary>
		/// The "dc"/"dd" block is gated on this constant itself rather than on a literal, so
		/// raising it means a caller passing 29 explicitly would no longer get those two fields.
		/// </summary>
		private const int Version = 29;
		
		/// <summary>
		/// Serializes data in the layout of the given format version, and an older version yields
		/// the layout an older reader expects. For example, version 17 omits "cl", "cm" and
		/// everything gated at 18 or higher, and writes only the first 12 achievements. Read
		/// matches these short keys by exact string, so renaming one here needs the same change
		/// there.
		/// </summary>
		public static string Write(Storage.Data data, int version = Version) {
			var textWriter = new System.IO.StringWriter();
			var wr = new JsonTextWriter(textWriter);
			// Formatting.None writes the whole object without whitespace between tokens.
			wr.Formatting = Formatting.None;
			wr.WriteStartObject();
			{
				// Player name goes first and "ver" right after it; Read decodes "s" by looking at
				// data.Version, so "ver" must precede "s" in the output.
				wr.WritePropertyName("a");
				wr.WriteValue(data.PlayerName);
				
				// Formats older than 2 carry no "ver" key, and Read then leaves data.Version at
				// whatever new Storage.Data() sets.
				if(version >= 2) {
					wr.WritePropertyName("ver");
					wr.WriteValue(version);
				}
				
				wr.WritePropertyName("b");
				wr.WriteValue(data.CouncilId);
				
				wr.WritePropertyName("c");
				wr.WriteValue(data.CouncilPrevId);
				
				wr.WritePropertyName("d");
				wr.WriteValue(data.CouncilVoteFor);
				
				wr.WritePropertyName("e");
				wr.WriteValue(data.CouncilRuller);
				
				wr.WritePropertyName("f");
				wr.WriteValue(data.CouncilCountryPower);
				
				wr.WritePropertyName("g");
				wr.WriteValue(data.LastVoteLawId);
				
				wr.WritePropertyName("h");
				wr.WriteValue((int)data.LastVoteLawMode);
				
				wr.WritePropertyName("j");
				wr.WriteValue(data.CouncilPrevPower);
				
				wr.WritePropertyName("k");
				wr.WriteValue(data.CountryCode);
				
				// Written only when PlayerType compares greater than Man; for Man or lower the key
				// is missing and Read leaves PlayerType at its default from new Storage.Data().
				if(data.PlayerType > Storage.Data.PlayerGenderAndRace.Man) {
					wr.WritePropertyName("l");
					wr.WriteValue((int)data.PlayerType);
				}
				
				wr.WritePropertyName("m");
				// Big numbers are written as strings via ToString(35), and Read rebuilds them with
				// the same 35 argument, so both sides must keep that argument in step.
				wr.WriteValue(data.Balance.ToString(35));
				
				wr.WritePropertyName("n");
				wr.WriteValue(data.Capital.ToString(35));
				
				// "o" is optional: a null threshold omits the key and Read leaves the field
				// untouched.
				if(data.LastResurrectionThreshold != null) {
					wr.WritePropertyName("o");
					wr.WriteValue(data.LastResurrectionThreshold.ToString(35));
				}
				
				wr.WritePropertyName("p");
				wr.WriteValue(data.TapLevel);
				
				wr.WritePropertyName("q");
				wr.WriteValue(data.Crystals);
				
				wr.WritePropertyName("r");
				wr.WriteValue(data.TechPoints);
				
				// From version 6, "s2" holds Power and "s" holds PowerLast, while earlier formats
				// put Power itself in "s". Example: Power 40 and PowerLast 35 at version 29 give
				// "s2":40,"s":35; at version 5 only "s":40 is written.
				if(version >= 6) {
					wr.WritePropertyName("s2");
					wr.WriteValue(data.Power);
					
					wr.WritePropertyName("s");
					wr.WriteValue(data.PowerLast);
				} else {
					wr.WritePropertyName("s");
					wr.WriteValue(data.Power);
				}
				
				// BossPassed is written as a JSON boolean, unlike the other flags, and Read picks
				// it up in its Boolean branch.
				wr.WritePropertyName("t");
				wr.WriteValue(data.BossPassed);
				
				// Only positive offsets are written; zero or negative leaves "zz" out and Read
				// keeps the default.
				if(data.TimeOffsetMin > 0) {
					wr.WritePropertyName("zz");
					wr.WriteValue(data.TimeOffsetMin);
				}
				
				wr.WritePropertyName("u");
				wr.WriteValue(data.GameStart.Serialize());
				
				wr.WritePropertyName("v");
				wr.WriteValue(data.ActiveGameDuration);
				
				wr.WritePropertyName("w");
				// Flags are stored as 1 or 0 integers; Read treats exactly 1 as true and any other
				// integer as false.
				wr.WriteValue(data.FiremanWasHere ? 1 : 0);
				
				// Mute flags are written only when set, so a missing "x" or "y" means the reader
				// keeps the default.
				if(data.IsMusicMuted) {
					wr.WritePropertyName("x");
					wr.WriteValue(1);
				}
				
				if(data.IsSoundMuted) {
					wr.WritePropertyName("y");
					wr.WriteValue(1);
				}
				
				wr.WritePropertyName("z");
				wr.WriteValue(data.AppPaused.Serialize());
				
				wr.WritePropertyName("A");
				wr.WriteValue(data.AdvRevenueX2End.Serialize());
				
				wr.WritePropertyName("B");
				wr.WriteValue(data.RevenueX2End24Hours.Serialize());
				
				wr.WritePropertyName("C");
				wr.WriteValue(data.BuildingUpgradeCountMultiplier);
				
				wr.WritePropertyName("D");
				wr.WriteValue(data.PlayerUpgradeCountMultiplier);
				
				wr.WritePropertyName("E");
				wr.WriteValue(data.LastTapUpgradeLevel);
				
				wr.WritePropertyName("F");
				wr.WriteValue(data.LastTapUpgrade.ToString(35));
				
				wr.WritePropertyName("G");
				wr.WriteValue(data.LastTapCostUpgrade.ToString(35));
				
				// "H" wraps a single array "I"; Read's "H" handler ignores the inner property name
				// and takes every integer before the closing brace as an element.
				wr.WritePropertyName("H");
				wr.WriteStartObject();
				{
					wr.WritePropertyName("I");
					wr.WriteStartArray();
					for(var j = 0; j < data.Player.RevenueUpgradeAllLevel.Length; j++) {
						wr.WriteValue(data.Player.RevenueUpgradeAllLevel[j] ? 1 : 0);
					}
					wr.WriteEndArray();
				}
				wr.WriteEndObject();
				
				// The whole law object is omitted when CurrentLaw is null, so Read then leaves
				// CurrentLaw as new Storage.Data() sets it.
				if(data.CurrentLaw != null) {
					wr.WritePropertyName("J");
					wr.WriteStartObject();
					{
						wr.WritePropertyName("K");
						wr.WriteValue((int)data.CurrentLaw.BonusType);
					
						wr.WritePropertyName("L");
						wr.WriteValue(data.CurrentLaw.Value);
					
						wr.WritePropertyName("M");

						// From version 14 the end time is a Serialize() string. Earlier formats
						// write the raw DateTime, which Json.NET emits as an ISO date and reads
						// back as a Date token, so Read's "J" handler accepts both forms.
						if(version >= 14) {
							wr.WriteValue(data.CurrentLaw.EndTime.Serialize());
						} else {
							wr.WriteValue(data.CurrentLaw.EndTime);
						}
					
						// "ay" carries the law id only from version 8.
						if(version >= 8) {
							wr.WritePropertyName("ay");
							wr.WriteValue(data.CurrentLaw.id);
						}
					}
					wr.WriteEndObject();
				}
				
				// Statistics object; Read's "N" handler matches its scalars and array elements by
				// the current property name, so a new key here needs a case there too.
				wr.WritePropertyName("N");
				wr.WriteStartObject();
				{
					wr.WritePropertyName("O");
					wr.WriteValue(data.Statistics.TapCount);
					
					wr.WritePropertyName("P");
					wr.WriteValue(data.Statistics.InvestorBonusCount);
					
					wr.WritePropertyName("Q");
					wr.WriteValue(data.Statistics.GameRestartCount);

					wr.WritePropertyName("R");
					wr.WriteValue(data.Statistics.TutorialStep);
					
					wr.WritePropertyName("S");
					// Arrays "S" and "W" are written at their current lengths, and Read rebuilds
					// them with as many elements as it finds.
					wr.WriteStartArray();
					for(var j = 0; j < data.Statistics.SuperAbilityUsageCount.Length; j++) {
						wr.WriteValue(data.Statistics.SuperAbilityUsageCount[j]);
					}
					wr.WriteEndArray();

					wr.WritePropertyName("T");
					wr.WriteValue(data.Statistics.AchievementTapCount);
					
					wr.WritePropertyName("U");
					wr.WriteValue(data.Statistics.AchievementInvestorBonusCount);
					
					wr.WritePropertyName("V");
					wr.WriteValue(data.Statistics.AchievementGameRestartCount);
					
					wr.WritePropertyName("W");
					wr.WriteStartArray();
					for(var j = 0; j < data.Statistics.AchievementSuperAbilityUsageCount.Length; j++) {
						wr.WriteValue(data.Statistics.AchievementSuperAbilityUsageCount[j]);
					}
					wr.WriteEndArray();
					
					if(version >= 18) {
						wr.WritePropertyName("cl");
						wr.WriteValue(data.Statistics.AchievementAttacksCount);
						
						wr.WritePropertyName("cm");
						wr.WriteValue(data.Statistics.AchievementVotesCount);
					}
					
					if(version >= 19) {
						wr.WritePropertyName("cn");
						wr.WriteValue(data.Statistics.TutorialPvpMap ? 1 : 0);

						wr.WritePropertyName("co");
						wr.WriteValue(data.Statistics.TutorialMoon ? 1 : 0);
					}
				}
				wr.WriteEndObject();
				
				wr.WritePropertyName("X");
				wr.WriteStartObject();
				{
					// Tech card keys are written verbatim as property names and Read adds them
					// through its fallback branches, so a key must not equal a top-level name Read
					// handles (such as "p"), which would be routed to that field instead.
					foreach(var kvp in data.AvailableTechCards) {
						wr.WritePropertyName(kvp.Key);
						wr.WriteValue(kvp.Value);
					}
				}
				wr.WriteEndObject();
				
				wr.WritePropertyName("Y");
				wr.WriteStartArray();
				{
					// At version 18 and above every achievement is written; older formats write
					// exactly the first 12, so data.Achievements needs at least 12 entries then.
					var achievementCount = data.Achievements.Length;
					if(version < 18) {
						achievementCount = 12;
					}
				
					for(var j = 0; j < achievementCount; j++) {
						wr.WriteValue(data.Achievements[j]);
					}
				}
				wr.WriteEndArray();
				
				wr.WritePropertyName("Z");
				wr.WriteStartObject();
				{
					// Ability ids become decimal strings here, the form int.Parse in Read expects.
					foreach(var kvp in data.SuperAbilityLastUsage) {
						wr.WritePropertyName(kvp.Key.ToString());
						wr.WriteValue(kvp.Value.Serialize());
					}
				}
				wr.WriteEndObject();
				
				wr.WritePropertyName("aa");
				wr.WriteStartObject();
				{
					foreach(var kvp in data.SuperAbilityResetTime) {
						wr.WritePropertyName(kvp.Key.ToString());
						wr.WriteValue(kvp.Value);
					}
				}
				wr.WriteEndObject();
				
				wr.WritePropertyName("ab");
				wr.WriteStartObject();
				{
					foreach(var kvp in data.SuperAbilityLevel) {
						wr.WritePropertyName(kvp.Key.ToString());
						wr.WriteValue(kvp.Value);
					}
				}
				wr.WriteEndObject();
				
				// Tasks are omitted when null or empty, and Read then leaves data.Tasks as new
				// Storage.Data() set it.
				if(data.Tasks != null && data.Tasks.Count > 0) {
					wr.WritePropertyName("ac");
					wr.WriteStartObject();
					{
						foreach(var kvp in data.Tasks) {
							wr.WritePropertyName(kvp.Key);
							wr.WriteValue(kvp.Value);
						}
					}
					wr.WriteEndObject();
				}

				// "ad" is always present, as an empty array when the history is null.
				wr.WritePropertyName("ad");
				wr.WriteStartArray();
				{
					if(data.TuboBuildingUsageHistory != null) {
						for(var j = 0; j < data.TuboBuildingUsageHistory.Count; j++) {
							wr.WriteValue(data.TuboBuildingUsageHistory[j].Serialize());
						}
					}
				}
				wr.WriteEndArray();
				
				wr.WritePropertyName("ae");
				wr.WriteStartObject();
				{
					// Keys longer than three characters are skipped, so those buildings are not
					// written and are absent after a round trip.
					foreach(var kvp in data.BuildingStates) {
						if(kvp.Key.Length > 3) {//оптимизация для 7х7 поля
							continue;
						}
					
						wr.WritePropertyName(kvp.Key);
						wr.WriteStartObject();
						{
							// Per-building fields; ParseBuildingStates matches them by these same
							// keys.
							wr.WritePropertyName("af");
							wr.WriteValue(kvp.Value.BuildingLevel);
							
							wr.WritePropertyName("ag");
							wr.WriteValue(kvp.Value.AutoCollect ? 1 : 0);
							
							wr.WritePropertyName("ah");
							wr.WriteValue(kvp.Value.BeginGenerating.Serialize());
							
							wr.WritePropertyName("ai");
							wr.WriteValue(kvp.Value.FiremanBeginWork.Serialize());
							
							wr.WritePropertyName("aj");
							wr.WriteValue(kvp.Value.FiremanDuration.Serialize());
							
							wr.WritePropertyName("ak");
							wr.WriteValue(kvp.Value.FiremanCrystals);
							
							// "al" and "am" are optional: a null target or a base level of 0 or
							// below leaves them out.
							if(kvp.Value.LastMafiaTarget != null) {
								wr.WritePropertyName("al");
								wr.WriteValue(kvp.Value.LastMafiaTarget.ToString(35));
							}
							
							if(kvp.Value.LastMafiaTargetBaseLevel > 0) {
								wr.WritePropertyName("am");
								wr.WriteValue(kvp.Value.LastMafiaTargetBaseLevel);
							}
							
							wr.WritePropertyName("an");
							wr.WriteStartArray();
							for(int j = 0, l = kvp.Value.RevenueUpgradeLevel.Length; j < l; j++) {
								wr.WriteValue(kvp.Value.RevenueUpgradeLevel[j] ? 1 : 0);
							}
							wr.WriteEndArray();

							// Plans are written only when non-null; a missing key leaves the plan
							// as new BuildingState() creates it on read.
							if(kvp.Value.FiremanBeginWorkPlan != null) {
								wr.WritePropertyName("ao");
								wr.WriteStartArray();
								for(var j = 0; j < kvp.Value.FiremanBeginWorkPlan.Count; j++) {
									wr.WriteValue(kvp.Value.FiremanBeginWorkPlan[j].Serialize());
								}
								wr.WriteEndArray();
							}

							if(kvp.Value.FiremanDurationPlan != null) {
								wr.WritePropertyName("ap");
								wr.WriteStartArray();
								for(var j = 0; j < kvp.Value.FiremanDurationPlan.Count; j++) {
									wr.WriteValue(kvp.Value.FiremanDurationPlan[j].Serialize());
								}
								wr.WriteEndArray();
							}
							
							// "aq" reuses the reader's temporary list from "an", which works
							// because the two arrays are never nested.
							wr.WritePropertyName("aq");
							wr.WriteStartArray();
							for(var j = 0; j < kvp.Value.PriceUpgradeLevel.Length; j++) {
								wr.WriteValue(kvp.Value.PriceUpgradeLevel[j] ? 1 : 0);
							}
							wr.WriteEndArray();
						}
						wr.WriteEndObject();
					}
				}
				wr.WriteEndObject();
				
				// From here on fields are grouped by the version that introduced them, and each
				// group is skipped when writing an older format.
				if(version >= 2) {
					wr.WritePropertyName("ar");
					wr.WriteValue(data.IsNotifDisabled ? 1 : 0);
					
					wr.WritePropertyName("as");
					wr.WriteValue(data.IsInvestorDisabled ? 1 : 0);
				}

				if(version >= 3) {
					wr.WritePropertyName("at");
					wr.WriteValue(data.LastFireA.Serialize());
					
					wr.WritePropertyName("au");
					wr.WriteValue(data.LastFireB.Serialize());
				}
				
				if(version >= 4) {
					wr.WritePropertyName("av");
					wr.WriteValue(data.NotifCrystalsShown ? 1 : 0);
				}
				
				if(version >= 5) {
					wr.WritePropertyName("aw");
					wr.WriteValue(data.LastWarPopup.Serialize());
				}

				if(version >= 7) {
					wr.WritePropertyName("ax");
					wr.WriteValue(data.LastLawVotingId);
				}

				if(version >= 9) {
					wr.WritePropertyName("az");
					wr.WriteValue(data.LastOpenedOfferId);
				}
				
				// Quests are written only from version 10 and only when non-empty.
				if(version >= 10) {
					if(data.Quests != null && data.Quests.Count > 0) {
						wr.WritePropertyName("ca");
						wr.WriteStartObject();
						{
							foreach(var kvp in data.Quests) {
								wr.WritePropertyName(kvp.Key);
								wr.WriteValue(kvp.Value);
							}
						}
						wr.WriteEndObject();
					}
				}
				
				if(version >= 11) {
					if(data.LastStatisticsCapital != null) {
						wr.WritePropertyName("cb");
						wr.WriteValue(data.LastStatisticsCapital.ToString(35));
					}
					
					wr.WritePropertyName("cc");
					wr.WriteValue(data.LastStatisticsTime.Serialize());
					
					if(data.LastStatisticsDailyRevenue != null) {
						wr.WritePropertyName("cd");
						wr.WriteValue(data.LastStatisticsDailyRevenue.ToString(35));
					}
				}
				
				if(version >= 13) {
					wr.WritePropertyName("cg");
					// Rewarded battles are flattened into one string of "id;status|" pairs.
					// Example: {5: status 2, 9: status 1} becomes "5;2|9;1|", and an empty map
					// gives "". The capacity is only an initial size hint.
					var sb = new StringBuilder(data.LastRewardedBattleIds.Count * 3);
					foreach(var kvp in data.LastRewardedBattleIds) {
						sb.Append(kvp.Key);
						sb.Append(';');
						sb.Append((int)kvp.Value);
						sb.Append('|');
					}

					wr.WriteValue(sb.ToString());
				}
				if(version >= 15) {
					wr.WritePropertyName("ch");
					// Shown battle ids become "id|" repeated, e.g. [3, 7] gives "3|7|"; Read
					// splits on '|' and drops the trailing empty piece.
					var sb = new StringBuilder(data.LastShownBattleIds.Count * 3);
					for(var i = 0; i < data.LastShownBattleIds.Count; i++) {
						sb.Append(data.LastShownBattleIds[i]);
						sb.Append('|');
					}
					wr.WriteValue(sb.ToString());
				}
				if(version >= 16) {
					wr.WritePropertyName("cj");
					wr.WriteValue(data.RateShown ? 1 : 0);
				}
				if(version >= 17) {
					wr.WritePropertyName("ck");
					wr.WriteValue(data.AttackCooldownEndAt.Serialize());
				}
				if(version >= 20) {
					wr.WritePropertyName("cp");
					wr.WriteValue(data.SaveBuildings ? 1 : 0);
				}
				if(version >= 21) {
					wr.WritePropertyName("cr");
					wr.WriteValue(data.LastTimestamp.Serialize());
				}
				if(version >= 22) {
					wr.WritePropertyName("cq");
					wr.WriteValue(data.LastFireStartA.Serialize());
					
					wr.WritePropertyName("cs");
					wr.WriteValue(data.LastFireStartB.Serialize());
				}
				if(version >= 23) {
					wr.WritePropertyName("ct");
					wr.WriteValue(data.LastOfferwallCredits);
				}
				if(version >= 24) {
					wr.WritePropertyName("cu");
					wr.WriteValue(data.LanguageCode);
				}
				if(version >= 25) {
					wr.WritePropertyName("cv");
					wr.WriteValue(data.ShopCard1);

					wr.WritePropertyName("cw");
					wr.WriteValue(data.ShopCard2);
					
					wr.WritePropertyName("cx");
					wr.WriteValue(data.ShopCard3);
					
					wr.WritePropertyName("cy");
					wr.WriteValue(data.ShopCardsOfferEnd.Serialize());
				}
				if(version >= 26) {
					wr.WritePropertyName("cz");
					wr.WriteValue((int)data.BanType);
				}
				if(version >= 28) {
					wr.WritePropertyName("da");
					wr.WriteValue(data.LastLeagueId);
					
					wr.WritePropertyName("db");
					wr.WriteValue(data.LastLeagueLevel);
				}
				// Because this is gated on the constant itself, these two fields are written for
				// the default version but not for any lower one.
				if(version >= Version) {
					wr.WritePropertyName("dc");
					wr.WriteValue(data.LastVisitDay.Serialize());
					
					wr.WritePropertyName("dd");
					wr.WriteValue(data.CurrentRevenueDay);
				}
				
			}
			wr.WriteEndObject();
			
			return textWriter.ToString();
		}
		
		/// <summary>
		/// Builds a fresh Storage.Data from JSON produced by Write at any version. A single loop
		/// reads tokens: name holds the last property name and blockName the array or object being
		/// filled, and each value is routed by those two. Keys Write left out keep the defaults of
		/// new Storage.Data().
		/// </summary>
		public static Storage.Data Read(string json) {
			var data = new Storage.Data();
			var textReader = new System.IO.StringReader(json);
			var rd = new JsonTextReader(textReader);

			// Achievements are gathered here while the "Y" array is read and copied into data only
			// when that array closes.
			var achievements = new List<int>(12);
			{
				// name is never reset after a value, so while an array is read it still names that
				// array; this is how "Y" elements reach the achievements list.
				string name = null;
				string blockName = null;

				while(rd.Read()) {
					switch(rd.TokenType) {
						case JsonToken.StartObject: {
							// The root object has no preceding property name and needs no
							// handling.
							if(string.IsNullOrEmpty(name)) {
								break;
							}

							switch(name) {
								// This handler consumes the whole "H" object, including its
								// closing brace, so the outer loop never sees that EndObject.
								case "H": {
									var revenueLevels = new List<bool>(200);
									while(rd.Read() && rd.TokenType != JsonToken.EndObject) {
										switch(rd.TokenType) {
											case JsonToken.Integer:
												// Json.NET reports every integer as a boxed long,
												// hence the cast to long before comparing or
												// narrowing here and below.
												revenueLevels.Add(((long)rd.Value) == 1);
												break;

											case JsonToken.EndArray:
												data.Player.RevenueUpgradeAllLevel = revenueLevels.ToArray();
												break;
										}
									}
									break;
								}

								// Reads the statistics object up to its closing brace, reusing the
								// outer name and blockName. After it returns they still hold the
								// last key seen inside "N" until the next property name overwrites
								// name.
								case "N": {
									var usageCounts = new List<int>(5);
									var achievementUsageCounts = new List<int>(5);
									while(rd.Read() && rd.TokenType != JsonToken.EndObject) {
										switch(rd.TokenType) {
											case JsonToken.PropertyName:
												name = (string)rd.Value;
												break;

											// blockName records which array the following integers
											// belong to, so EndArray knows whether to fill
											// SuperAbilityUsageCount or
											// AchievementSuperAbilityUsageCount.
											case JsonToken.StartArray:
												blockName = name;
												break;

											case JsonToken.EndArray:
												if(blockName == "S") {
													data.Statistics.SuperAbilityUsageCount = usageCounts.ToArray();
												} else if(blockName == "W") {
													data.Statistics.AchievementSuperAbilityUsageCount = achievementUsageCounts.ToArray();
												}
												break;

											// Array elements reach the "S" and "W" cases because
											// name still holds the array's key while its elements
											// are read.
											case JsonToken.Integer:
												switch(name) {
													case "O":
														data.Statistics.TapCount = (int)(long)rd.Value;
														break;

													case "P":
														data.Statistics.InvestorBonusCount = (int)(long)rd.Value;
														break;

													case "Q":
														data.Statistics.GameRestartCount = (int)(long)rd.Value;
														break;

													case "R":
														data.Statistics.TutorialStep = (int)(long)rd.Value;
														break;

													case "S":
														usageCounts.Add((int)(long)rd.Value);
														break;

													case "T":
														data.Statistics.AchievementTapCount = (int)(long)rd.Value;
														break;

													case "U":
														data.Statistics.AchievementInvestorBonusCount = (int)(long)rd.Value;
														break;

													case "V":
														data.Statistics.AchievementGameRestartCount = (int)(long)rd.Value;
														break;

													case "cl":
														data.Statistics.AchievementAttacksCount = (int)(long)rd.Value;
														break;

													case "cm":
														data.Statistics.AchievementVotesCount = (int)(long)rd.Value;
														break;

													case "cn":
														data.Statistics.TutorialPvpMap = (((long)rd.Value) == 1);
														break;

													case "co":
														data.Statistics.TutorialMoon = (((long)rd.Value) == 1);
														break;

													case "W":
														achievementUsageCounts.Add((int)(long)rd.Value);
														break;
												}
												break;
										}
									}
									break;
								}

								// For these objects the case only creates the container and sets
								// blockName. Their entries arrive as later tokens and are added in
								// the default branches of the String, Integer and Boolean cases,
								// and the EndObject case clears blockName when the object closes.
								case "X":
									data.AvailableTechCards = new Dictionary<string, byte>(5);
									blockName = name;
									break;

								case "Z":
									data.SuperAbilityLastUsage = new Dictionary<int, DateTime>(5);
									blockName = name;
									break;

								case "aa":
									blockName = name;
									data.SuperAbilityResetTime = new Dictionary<int, int>(5);
									break;

								case "ab":
									data.SuperAbilityLevel = new Dictionary<int, int>(5);
									blockName = name;
									break;

								case "ad":
									data.TuboBuildingUsageHistory = new List<DateTime>(5);
									blockName = name;
									break;

								case "ac":
									data.Tasks = new Dictionary<string, bool>(5);
									blockName = name;
									break;

								case "ca":
									data.Quests = new Dictionary<string, bool>(10);
									blockName = name;
									break;

								// ParseBuildingStates reads through the closing brace of "ae"
								// before returning.
								case "ae":
									ParseBuildingStates(ref data, ref rd);
									break;

								// The law object is consumed here. lawField tracks its current key
								// so the integers "K" and "ay" can be told apart, while "L" is its
								// only Float and "M" its only date or string.
								case "J": {
									data.CurrentLaw = new Storage.Data.LawBonus();
									string lawField = null;
									while(rd.Read() && rd.TokenType != JsonToken.EndObject) {
										switch(rd.TokenType) {
											case JsonToken.Integer:
												if(lawField == "K") {
													data.CurrentLaw.BonusType = (LawBonusType)(int)(long)rd.Value;
												} else if(lawField == "ay") {
													data.CurrentLaw.id = (int)(long)rd.Value;
												}
												break;

											case JsonToken.Float:
												data.CurrentLaw.Value = (float)(double)rd.Value;
												break;

											// Date tokens come from law end times written as raw
											// DateTime by formats before 14; String tokens come
											// from the Serialize() form used from 14 on.
											case JsonToken.Date:
												data.CurrentLaw.EndTime = (DateTime)rd.Value;
												break;

											case JsonToken.String:
												data.CurrentLaw.EndTime = (rd.Value as string).Deserialize();
												break;

											case JsonToken.PropertyName:
												lawField = (string)rd.Value;
												break;
										}
									}
									break;
								}
							}
							break;
						}

						// Any array records its key; for "ad" this is how its string elements are
						// later appended to the history.
						case JsonToken.StartArray: {
							blockName = name;
							break;
						}

						case JsonToken.PropertyName: {
							name = (string)rd.Value;
							break;
						}

						// On closing "Y", the collected values are copied into a 13-slot array.
						// Fewer values leave the remaining slots 0, e.g. 12 values from an old
						// format leave index 12 at 0, while more than 13 make List.CopyTo throw
						// ArgumentException.
						case JsonToken.EndArray: {
							if(blockName == "Y") {
								data.Achievements = new int[13];
								achievements.CopyTo(data.Achievements);
							}
							blockName = null;
							break;
						}

						// Closing an object ends whatever map was being filled, so later values
						// with unrelated names are not added to it.
						case JsonToken.EndObject: {
							blockName = null;
							break;
						}

						case JsonToken.String: {
							// name is null only before the first property, so strings there are
							// ignored.
							if(name != null) {
								switch(name) {
									case "a":
										data.PlayerName = (string)rd.Value;
										break;
									
									case "k":
										data.CountryCode = (string)rd.Value;
										break;

									case "cu":
										data.LanguageCode = (string)rd.Value;
										break;
									
									case "m":
										data.Balance = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "n":
										data.Capital = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "cb":
										data.LastStatisticsCapital = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "cd":
										data.LastStatisticsDailyRevenue = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "o":
										data.LastResurrectionThreshold = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "F":
										data.LastTapUpgrade = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "G":
										data.LastTapCostUpgrade = new BigNumber.FastBigNumber((string)rd.Value, 35);
										break;
									
									case "Sig":
										data.Sig = (string)rd.Value;
										break;
									
									case "d":
										data.CouncilVoteFor = (string)rd.Value;
										break;
									
									case "e":
										data.CouncilRuller = (string)rd.Value;
										break;

									case "u":
										data.GameStart = (rd.Value as string).Deserialize();
										break;
										
									case "cr":
										data.LastTimestamp = (rd.Value as string).Deserialize();
										break;

									case "cc":
										data.LastStatisticsTime = (rd.Value as string).Deserialize();
										break;
									
									case "A":
										data.AdvRevenueX2End = (rd.Value as string).Deserialize();
										break;
									
									case "B":
										data.RevenueX2End24Hours = (rd.Value as string).Deserialize();
										break;
									
									case "z":
										data.AppPaused = (rd.Value as string).Deserialize();
										break;
									
									case "at":
										data.LastFireA = (rd.Value as string).Deserialize();
										break;
									
									case "au":
										data.LastFireB = (rd.Value as string).Deserialize();
										break;
										
									case "cq":
										data.LastFireStartA = (rd.Value as string).Deserialize();
										break;
									
									case "cs":
										data.LastFireStartB = (rd.Value as string).Deserialize();
										break;
									
									case "aw":
										data.LastWarPopup = (rd.Value as string).Deserialize();
										break;

									case "dc":
										data.LastVisitDay = (rd.Value as string).Deserialize();
										break;
									
									case "cv":
										data.ShopCard1 = rd.Value as string;
										break;

									case "cw":
										data.ShopCard2 = rd.Value as string;
										break;

									case "cx":
										data.ShopCard3 = rd.Value as string;
										break;

									case "cy":
										data.ShopCardsOfferEnd = (rd.Value as string).Deserialize();
										break;
									
									case "cg":
										// Parses Write's "id;status|" string: "5;2|9;1|" splits
										// into "5;2" and "9;1", giving {5: 2, 9: 1} with each
										// status cast to BattleStatus. An empty string yields an
										// empty map; a malformed pair makes uint.Parse or the
										// index throw, and a repeated id makes Add throw.
										var entries = ((string)rd.Value).Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
										var rewardedBattles = new Dictionary<uint, ServerResponsePvpInfoRaw.BattleStatus>(entries.Length);
										for(var i = 0; i < entries.Length; i++) {
											var parts = entries[i].Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
											rewardedBattles.Add(uint.Parse(parts[0]), (ServerResponsePvpInfoRaw.BattleStatus)uint.Parse(parts[1]));
										}
										data.LastRewardedBattleIds = rewardedBattles;
										break;
									
									case "ch":
										// Reuses entries from the "cg" case; "3|7|" gives [3, 7].
										entries = ((string)rd.Value).Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
										var shownBattles = new List<uint>(entries.Length);
										for(var i = 0; i < entries.Length; i++) {
											shownBattles.Add(uint.Parse(entries[i]));
										}
										data.LastShownBattleIds = shownBattles;
										break;

									case "ck":
										data.AttackCooldownEndAt = (rd.Value as string).Deserialize();
										break;

									// Strings under other names are treated as entries of the open
									// map or array named by blockName: "Z" parses the name as an
									// ability id, "ad" appends to the history.
									default:
										switch(blockName) {
											case "Z":
												if(rd.Value != null) {
													data.SuperAbilityLastUsage.Add(int.Parse(name), (rd.Value as string).Deserialize());
												}
												break;
												
											case "ad":
												if(rd.Value != null) {
													data.TuboBuildingUsageHistory.Add((rd.Value as string).Deserialize());
												}
												break;
										}
										break;
								}
							}
							break;
						}

						case JsonToken.Integer: {
							switch(name) {
								case "p":
									data.TapLevel = (uint)(long)rd.Value;
									break;
								
								case "q":
									data.Crystals = (uint)(long)rd.Value;
									break;
								
								case "r":
									data.TechPoints = (uint)(long)rd.Value;
									break;
								
								case "s2":
									data.Power = (uint)(long)rd.Value;
									break;

								case "s":
									// "s" means PowerLast only when the "ver" already read is 6 or
									// more; this relies on Write putting "ver" before "s".
									if(data.Version >= 6) {
										data.PowerLast = (uint)(long)rd.Value;
									} else {
										data.Power = (uint)(long)rd.Value;
									}
									break;

								case "E":
									data.LastTapUpgradeLevel = (uint)(long)rd.Value;
									break;

								case "w":
									data.FiremanWasHere = (((long)rd.Value) == 1);
									break;
								
								case "x":
									data.IsMusicMuted = (((long)rd.Value) == 1);
									break;

								case "zz":
									// TimeOffsetMin takes the long as read, without narrowing.
									data.TimeOffsetMin = (long)rd.Value;
									break;
								
								case "y":
									data.IsSoundMuted = (((long)rd.Value) == 1);
									break;
								
								case "C":
									data.BuildingUpgradeCountMultiplier = (int)(long)rd.Value;
									break;
								
								case "D":
									data.PlayerUpgradeCountMultiplier = (int)(long)rd.Value;
									break;
								
								// Each element of the "Y" array lands here because name stays "Y"
								// while its elements are read.
								case "Y":
									achievements.Add((int)(long)rd.Value);
									break;
								
								case "b":
									data.CouncilId = (int)(long)rd.Value;
									break;
								
								case "c":
									data.CouncilPrevId = (int)(long)rd.Value;
									break;
								
								case "l":
									data.PlayerType = (Storage.Data.PlayerGenderAndRace)(int)(long)rd.Value;
									break;
								
								case "f":
									data.CouncilCountryPower = (int)(long)rd.Value;
									break;
								
								case "g":
									data.LastVoteLawId = (int)(long)rd.Value;
									break;
								
								case "ax":
									data.LastLawVotingId = (int)(long)rd.Value;
									break;
								
								case "h":
									data.LastVoteLawMode = (ServerResponseConcilLaw.Mode)(int)(long)rd.Value;
									break;
								
								case "j":
									data.CouncilPrevPower = (uint)(long)rd.Value;
									break;
								
								case "ar":
									data.IsNotifDisabled = (((long)rd.Value) == 1);
									break;
								
								case "as":
									data.IsInvestorDisabled = (((long)rd.Value) == 1);
									break;
								
								case "av":
									data.NotifCrystalsShown = (((long)rd.Value) == 1);
									break;

								case "az":
									data.LastOpenedOfferId = (int)(long)rd.Value;
									break;

								case "cj":
									data.RateShown = (((long)rd.Value) == 1);
									break;

								case "cp":
									data.SaveBuildings = (((long)rd.Value) == 1);
									break;

								case "ct":
									data.LastOfferwallCredits = (uint)(long)rd.Value;
									break;

								case "cz":
									data.BanType = (ServerResponse.BanType)(int)(long)rd.Value;
									break;

								case "da":
									data.LastLeagueId = (int)(long)rd.Value;
									break;

								case "db":
									data.LastLeagueLevel = (int)(long)rd.Value;
									break;

								case "dd":
									data.CurrentRevenueDay = (int)(long)rd.Value;
									break;

								//версия
								case "ver":
									data.Version = (int)(long)rd.Value;
									break;

								// Integers under other names belong to the open map: ability reset
								// times and levels with the name parsed as an int, or tech cards
								// keyed by the raw name with the value narrowed to a byte.
								default:
									switch(blockName) {
										case "aa":
											data.SuperAbilityResetTime.Add(int.Parse(name), (int)(long)rd.Value);
											break;
										
										case "ab":
											data.SuperAbilityLevel.Add(int.Parse(name), (int)(long)rd.Value);
											break;

										case "X":
											data.AvailableTechCards.Add(name, (byte)(long)rd.Value);
											break;
									}
									break;
							}
							break;
						}

						// BossPassed is the only top-level boolean; the second switch then routes
						// booleans inside the Tasks and Quests maps by blockName. Both switches
						// run for every boolean.
						case JsonToken.Boolean: {
							switch(name) {
								case "t":
									data.BossPassed = (bool)rd.Value;
									break;
							}
							switch(blockName) {
								case "ac":
									data.Tasks.Add(name, (bool)rd.Value);
									break;
								
								case "ca":
									data.Quests.Add(name, (bool)rd.Value);
									break;
							}
							break;
						}
						
						// ActiveGameDuration is the only Float handled at top level; the law value
						// is consumed inside the "J" handler.
						case JsonToken.Float: {
							switch(name) {
								case "v":
									data.ActiveGameDuration = (float)(double)rd.Value;
									break;
							}
							break;
						}
						
						// Top-level Date tokens are ignored.
						case JsonToken.Date: {
							break;
						}

						case JsonToken.Null: {
							break;
						}

						case JsonToken.Undefined: {
							break;
						}

						// Together with the cases above these cover every JsonToken member, so the
						// default only fires for a value outside that enum.
						case JsonToken.StartConstructor:
						case JsonToken.EndConstructor:
						case JsonToken.Comment:
						case JsonToken.Raw:
						case JsonToken.Bytes:
						case JsonToken.None: {
							break;
						}

						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Called right after the StartObject of "ae" has been read, and reads until that object's
		/// closing brace. depth counts open objects: 1 is the building map itself, 2 is one
		/// building. Each building's fields fill a fresh BuildingState, stored under its key when
		/// the building's object closes; a repeated key overwrites the earlier state.
		/// </summary>
		private static void ParseBuildingStates(ref Storage.Data data, ref JsonTextReader rd) {
			string name = null;
			byte depth = 1;

			Storage.Data.BuildingState state = null;
			string buildingId = null;
			// Temporary lists are filled while an array is open and attached to the state when it
			// closes; upgradeLevels serves both "an" and "aq" because Write never nests them.
			List<bool> upgradeLevels = null;
			List<DateTime> beginWorkPlan = null;
			List<TimeSpan> durationPlan = null;

			while(rd.Read()) {
				switch(rd.TokenType) {
					case JsonToken.PropertyName: {
						name = (string)rd.Value;
						break;
					}
					
					// Each array start allocates a new list, so values from one building or one
					// upgrade array never carry into another.
					case JsonToken.StartArray: {
						switch(name) {
							case "an":
							case "aq":
								upgradeLevels = new List<bool>(500);
								break;
							
							case "ao":
								beginWorkPlan = new List<DateTime>(5);
								break;
							
							case "ap":
								durationPlan = new List<TimeSpan>(5);
								break;
						}
						break;
					}

					//в том числе и дата
					case JsonToken.String: {
						// Timestamps arrive as strings and are decoded here: "aj" and "ap" hold
						// durations and use DeserializeTimespan, the others use Deserialize.
						switch(name) {
							case "aj":
								state.FiremanDuration = CoreExtensions.DeserializeTimespan(rd.Value as string);
								break;
							
							case "ap":
								durationPlan.Add(CoreExtensions.DeserializeTimespan(rd.Value as string));
								break;
							
							case "al":
								state.LastMafiaTarget = new BigNumber.FastBigNumber((string)rd.Value, 35);
								break;
							
							case "ah":
								state.BeginGenerating = (rd.Value as string).Deserialize();
								break;
							
							case "ai":
								state.FiremanBeginWork = (rd.Value as string).Deserialize();
								break;
							
							case "ao":
								beginWorkPlan.Add((rd.Value as string).Deserialize());
								break;
						}
						break;
					}
					
					// name still holds the array's key at its end, which selects the field that
					// receives the collected list.
					case JsonToken.EndArray: {
						switch(name) {
							case "an":
								state.RevenueUpgradeLevel = upgradeLevels.ToArray();
								break;
							
							case "aq":
								state.PriceUpgradeLevel = upgradeLevels.ToArray();
								break;
							
							case "ao":
								state.FiremanBeginWorkPlan = beginWorkPlan;
								break;
							
							case "ap":
								state.FiremanDurationPlan = durationPlan;
								break;
						}
						break;
					}

					// Integer elements of "an" and "aq" reach the shared list because name stays
					// the array key while its elements are read.
					case JsonToken.Integer: {
						switch(name) {
							case "af":
								state.BuildingLevel = (int)(long)rd.Value;
								break;
							
							case "ag":
								state.AutoCollect = (((long)rd.Value) == 1);
								break;
							
							case "ak":
								state.FiremanCrystals = (int)(long)rd.Value;
								break;
							
							case "am":
								state.LastMafiaTargetBaseLevel = (int)(long)rd.Value;
								break;
							
							case "an":
							case "aq":
								upgradeLevels.Add(((long)rd.Value) == 1);
								break;
						}
						break;
					}

					// Depth 2 is a building's own object, whose key is the property name just
					// read; Write's layout has no deeper objects.
					case JsonToken.StartObject: {
						depth++;
						switch(depth) {
							case 2: {
								buildingId = name;
								state = new Storage.Data.BuildingState();
								break;
							}
						}
						break;
					}

					// Returning at depth 0 leaves the reader on the EndObject of "ae", so Read's
					// loop continues with the next top-level token. Depth 1 means one building has
					// just closed.
					case JsonToken.EndObject: {
						depth--;
						switch(depth) {
							case 0: {
								return;
							}
							
							case 1: {
								data.BuildingStates[buildingId] = state;
								break;
							}
						}
						break;
					}
					
					case JsonToken.Date: {
						break;
					}

					default: {
						break;
					}
				}
			}
		}
	}
}
