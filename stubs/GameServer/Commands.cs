// The commands of the server stand-in: each answers what the client's Game*Command.OnResponse reads
// and changes the player's state as the command's DoIt changes the client's copy. A command the
// player's state cannot carry out (not enough fuel, no such vehicle, ...) is refused with "err",
// as the game's server refuses what a client could only send out of step with it.
// Config sheets: Data/config/<ConfigData.ConfigSheet name>.json, an array of rows whose keys are the
// Config* classes' field names without "m_" (as the spreadsheet columns: "ID", "ItemID_1", ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

partial class Server
{
	static readonly string[] Sheets = { "Achievements", "ActionCosts", "Enemies", "GameConstants", "Items", "LootBoxes",
		"Missions", "NodeSlots", "PlayerLevels", "Production", "Recipes", "StoreProducts", "Tasks", "TimeCosts", "Vehicles",
		"Zones", "Abilities", "CombatMaps", "CombatTestSetup", "DevicePerfs", "Drivers", "LangEnglish", "LangGerman", "Weapons" };

	readonly Dictionary<string, JsonArray> m_configs = new Dictionary<string, JsonArray>();
	readonly Dictionary<string, string> m_hashes = new Dictionary<string, string>();
	readonly int m_startedAt = Now();

	void LoadConfigs()
	{
		foreach (string sheet in Sheets)
		{
			byte[] bytes = File.ReadAllBytes(Path.Combine(m_dataDir, "config", sheet + ".json"));
			m_configs[sheet] = (JsonArray)JsonNode.Parse(bytes);
			m_hashes[sheet] = Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
		}
	}

	public JsonArray Sheet(string name)
	{
		return m_configs.TryGetValue(name ?? "", out JsonArray rows) ? rows : new JsonArray();
	}

	JsonObject Row(string sheet, string id, string key = "ID")
	{
		return Find(m_configs[sheet], key, id);
	}

	double Const(string name)
	{
		return Num(Row("GameConstants", name, "Constant"), "Value");
	}

	static List<(string id, int amount)> Pairs(string list)
	{
		List<(string, int)> r = new List<(string, int)>();
		if (!string.IsNullOrEmpty(list))
			foreach (string part in list.Split(','))
			{
				int eq = part.IndexOf('=');
				r.Add((part.Substring(0, eq).Trim(), int.Parse(part.Substring(eq + 1).Trim())));
			}
		return r;
	}

	void Run(Player p, string name, JsonObject cmd, JsonObject result)
	{
		JsonObject st = p.State;
		JsonObject wallet = Obj(st, "wallet");
		JsonObject convoy = Obj(st, "convoy");
		switch (name)
		{
		case "getGameConfig":
		{
			JsonArray configs = new JsonArray();
			JsonArray filter = cmd["filter"] as JsonArray;
			List<string> names = new List<string>();
			if (filter == null) names.AddRange(Sheets);
			else foreach (JsonNode f in filter) names.Add(Str(f, "name"));
			foreach (string sheet in names)
			{
				string served = m_configs.ContainsKey(sheet) ? sheet : sheet.StartsWith("Lang") ? "LangEnglish" : null;
				if (served == null) continue;
				JsonObject c = new JsonObject { ["name"] = sheet, ["hash"] = m_hashes[served] };
				if (Str(Find(filter ?? new JsonArray(), "name", sheet), "hash") != m_hashes[served])
					c["config"] = m_configs[served].DeepClone();
				configs.Add(c);
			}
			result["configs"] = configs;
			break;
		}
		case "getStreetMap": result["streetMap"] = ReadData("streetmap.json"); break;
		case "getWeather":
			result["weather"] = ReadData("weather.json");
			foreach (JsonNode storm in (JsonArray)result["weather"]["storms"]) storm["positionAtTS"] = m_startedAt; // the storms set off when the server started
			break;
		case "getFullMarketInfo": result["fullMarketInfo"] = ReadData("market.json"); break;
		case "getAssetBundles": result["assetBundles"] = ReadData("assetbundles.json"); break;
		case "getDeveloperMagic": break; // no "magic": nobody is a developer
		case "getMessages":
		case "getBattleResults":
		case "getLeaderboard":
		{
			string file = name == "getMessages" ? "messages.json" : name == "getBattleResults" ? "battleresults.json" : "leaderboard.json";
			JsonArray entries = new JsonArray();
			foreach (JsonNode e in (JsonArray)ReadData(file))
				if (name == "getLeaderboard" || !p.Seen.Contains(Str(e, "uid"))) entries.Add(e.DeepClone());
			if (name == "getMessages") { result["messages"] = entries; break; }
			result["start"] = 0;
			result["count"] = entries.Count;
			result["entries"] = entries;
			break;
		}
		case "markMessagesSeen":
		case "markBattleResultsSeen":
			foreach (JsonNode uid in Arr(cmd, name == "markMessagesSeen" ? "messageUids" : "battleResultUids"))
				p.Seen.Add((string)uid);
			break;
		case "echo": result["body"] = Str(cmd, "text"); break;
		case "flush":
		case "hackSetCommandDelay":
		case "hackForceAmbush":
		case "hackSpawnPVPBattle":
		case "bailBattle":
		case "claimRewardForWatchingAd": // there is no ad service, so no reward
			break;
		case "verifyIapAndroid": result["code"] = "refused"; break; // a receipt cannot be checked here
		case "hackGainCoins": AddItem(st, "coins", Int(cmd, "amount")); break;
		case "hackGainPremium": AddItem(st, "premium", Int(cmd, "amount")); break;
		case "hackGainXp": AddItem(st, "xp", Int(cmd, "amount")); break;
		case "hackSummonResources":
			foreach (JsonNode item in m_configs["Items"])
				if (Str(item, "Type") == "Resource") AddItem(st, Str(item, "ID"), Int(cmd, "amount"));
			break;
		case "hackFastForward":
			foreach (JsonNode r in Arr(Obj(st, "crafting"), "recipes"))
				r["finishedAtTS"] = Int(r, "finishedAtTS") - Int(cmd, "seconds");
			break;
		case "hackForceTreasure": // on an ambush node, the only kind that shows a treasure (MapNode)
			Pois(st).Add(new JsonObject { ["uid"] = NewUid("poi"), ["nodeId"] = Nearest(Str(convoy, "currentNode"), t => t == "Ambush"), ["poiType"] = "treasure", ["lootBoxId"] = "lb_treasure_1" });
			break;
		case "hackSpawnPVEBattle":
		{
			JsonArray enemies = new JsonArray();
			foreach (JsonNode e in m_configs["Enemies"]) enemies.Add(JsonNode.Parse(Str(e, "vehicleConfig")));
			string uid = NewUid("poi");
			Pois(st).Add(new JsonObject { ["uid"] = uid, ["nodeId"] = Nearest(Str(cmd, "nodeId"), t => t != "City"), ["poiType"] = "pve", ["name"] = Str(m_configs["CombatMaps"][0], "Name"), ["level"] = Int(st, "level"),
				["battleId"] = "bt_" + uid, ["battleType"] = "Attack", ["combatMapId"] = Str(m_configs["CombatMaps"][0], "ID"), ["lootBoxId"] = "lb_battle_1",
				["enemyGroups"] = enemies.ToJsonString(), ["fame"] = 1, ["xp"] = 10, ["coins"] = 20 });
			break;
		}
		case "saveTutorialState": st["tutorialState"] = Str(cmd, "state"); break;
		case "setName":
		{
			string newName = (Str(cmd, "name") ?? "").Trim();
			bool taken = newName.Length == 0;
			foreach (Player other in m_playersByKey.Values)
				taken |= other != p && Str(other.State, "name") == newName;
			if (taken) result["suggestions"] = new JsonArray(JsonValue.Create((newName.Length == 0 ? "Driver" : newName) + (m_nextUid++)));
			else st["name"] = newName;
			break;
		}
		case "moveTo":
		{
			List<string> path = new List<string>((Str(cmd, "via") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));
			path.Add(Str(cmd, "target"));
			int cost = path.Count * Int(Row("ActionCosts", "Move", "ActionID"), "FuelCost");
			if (Int(convoy, "fuel") < cost) throw new Refusal("not enough fuel");
			JsonArray nodes = (JsonArray)ReadData("streetmap.json")["data"]["nodes"];
			string at = path[path.Count - 1];
			foreach (string n in path)
			{
				if (Find(nodes, "id", n) == null) throw new Refusal("unknown node " + n);
				if (Str(Find(nodes, "id", n), "nodeType") == "Ambush") { at = n; break; }
			}
			convoy["fuel"] = Int(convoy, "fuel") - cost;
			convoy["currentNode"] = at;
			result["nodeId"] = at;
			break;
		}
		case "repairVehicle":
		{
			JsonObject v = Vehicle(st, Str(cmd, "vehicleUid"));
			Spend(wallet, Int(cmd, "maxPremium"));
			v["health"] = Int(v, "maxHealth");
			v["lastRepairAtTS"] = Now();
			break;
		}
		case "usePremiumForFuel":
		{
			int max = (int)Const("MaxFuel");
			Spend(wallet, (int)Math.Ceiling(Const("PremiumFuelCostFactor") * (max - Int(convoy, "fuel"))));
			convoy["fuel"] = max;
			break;
		}
		case "equipItem":
		case "unequipItem":
		{
			string item = Str(cmd, "itemId");
			JsonObject v = Vehicle(st, Str(cmd, name == "equipItem" ? "vehicleId" : "vehicleUid"));
			if (name == "equipItem" && Find(Arr(Obj(st, "inventory"), "slots"), "id", item) == null) throw new Refusal("item not owned: " + item);
			string kind = Row("Weapons", item) != null ? "weapon" : Row("Abilities", item) != null ? "ability" : throw new Refusal("not a weapon or ability: " + item);
			SetEquipped(v, kind, name == "equipItem" ? item : "");
			JsonObject slot = Find(Arr(Obj(st, "inventory"), "slots"), "id", item);
			if (slot != null) slot["used"] = name == "equipItem" ? 1 : 0;
			break;
		}
		case "activateVehicle":
		case "deactivateVehicle":
		{
			string uid = Str(Vehicle(st, Str(cmd, "vehicleUid")), "id");
			JsonArray drivers = Arr(convoy, "drivers");
			foreach (JsonNode d in drivers)
				if (Str(d, "vehicleId") == uid) d["vehicleId"] = "";
			if (name == "activateVehicle")
			{
				JsonNode driver = cmd.ContainsKey("slotNumber") ? drivers[Int(cmd, "slotNumber")] : null;
				if (driver == null)
					foreach (JsonNode d in drivers)
						if (string.IsNullOrEmpty(Str(d, "vehicleId"))) { driver = d; break; }
				if (driver == null) throw new Refusal("no free driver");
				driver["vehicleId"] = uid;
			}
			break;
		}
		case "exchangeDriver":
		{
			string driverId = Str(cmd, "driverId");
			if (Row("Drivers", driverId) == null) throw new Refusal("unknown driver " + driverId);
			Arr(convoy, "drivers")[Int(cmd, "slot")]["driverId"] = driverId;
			break;
		}
		case "sellItem":
		{
			string item = Str(cmd, "id");
			int amount = Int(cmd, "amount");
			JsonObject market = (JsonObject)ReadData("market.json");
			int node = Arr(market, "nodeIds").IndexOf(Arr(market, "nodeIds").FirstOrNull(n => (string)n == Str(convoy, "currentNode")));
			int index = Arr(market, "itemIds").IndexOf(Arr(market, "itemIds").FirstOrNull(n => (string)n == item));
			if (node < 0 || index < 0) throw new Refusal("no market for " + item + " here");
			if (Have(st, item) < amount) throw new Refusal("not enough " + item);
			RemoveItem(st, item, amount);
			AddItem(st, "coins", (int)Arr(market, "buyingPrices")[node][index] * amount);
			st["items_sold"] = Int(st, "items_sold") + amount; // an Achievements counter
			break;
		}
		case "startRecipe":
		{
			string id = Str(cmd, "recipeId");
			JsonObject recipe = Row("Recipes", id) ?? throw new Refusal("unknown recipe " + id);
			foreach (var (item, amount) in Pairs(Str(recipe, "Input")))
				if (Have(st, item) < amount) throw new Refusal("not enough " + item);
			Spend(wallet, Int(cmd, "maxPremium"));
			foreach (var (item, amount) in Pairs(Str(recipe, "Input")))
				RemoveItem(st, item, amount);
			Arr(Obj(st, "crafting"), "recipes").Add(new JsonObject { ["uid"] = NewUid("recipe"), ["recipeId"] = id, ["finishedAtTS"] = Now() + Int(recipe, "Duration") });
			break;
		}
		case "collectRecipe":
		{
			JsonArray recipes = Arr(Obj(st, "crafting"), "recipes");
			JsonObject r = Find(recipes, "uid", Str(cmd, "recipeUid")) ?? throw new Refusal("no recipe " + Str(cmd, "recipeUid"));
			Spend(wallet, Int(cmd, "maxPremium"));
			recipes.Remove(r);
			string id = Str(r, "recipeId");
			CollectOutputs(st, Str(Row("Recipes", id), "Output"));
			result["recipeId"] = id;
			break;
		}
		case "completeMissionTask":
		{
			JsonObject m = Mission(st, Str(cmd, "missionUid"));
			string[] tasks = Tasks(m);
			JsonObject task = Int(m, "currentTask") < tasks.Length ? Row("Tasks", tasks[Int(m, "currentTask")].Trim()) : null;
			List<(string id, int amount)> needs = Pairs(Str(task, "ItemReqs")); // a delivery: the convoy brings them to the task's location
			if (needs.Count > 0 && Str(convoy, "currentNode") != Str(task, "Location")) throw new Refusal("the convoy is not at " + Str(task, "Location"));
			foreach (var (item, amount) in needs)
				if (Have(st, item) < amount) throw new Refusal("not enough " + item);
			foreach (var (item, amount) in needs)
				RemoveItem(st, item, amount);
			m["currentTask"] = Int(m, "currentTask") + 1;
			m["isCompleted"] = tasks.Length <= Int(m, "currentTask");
			break;
		}
		case "collectMissionReward":
		{
			JsonObject m = Mission(st, Str(cmd, "missionUid"));
			if (!(bool)m["isCompleted"]) throw new Refusal("mission not completed");
			AddLoot(st, Str(Row("Missions", Str(m, "missionId")), "Rewards"));
			Arr(st, "missions").Remove(m);
			break;
		}
		case "spawnDailyMissionForPremium":
		{
			string type = Str(cmd, "dailyType");
			JsonObject config = Row("Missions", type, "MissionType") ?? throw new Refusal("no " + type + " mission");
			Spend(wallet, (int)Const("PremiumCostForDaily"));
			Arr(st, "missions").Add(new JsonObject { ["uid"] = NewUid("mission"), ["missionId"] = Str(config, "ID"), ["currentTask"] = 0, ["isCompleted"] = false });
			break;
		}
		case "collectAchievementReward":
		{
			string id = Str(cmd, "achievementId");
			JsonObject a = Row("Achievements", id) ?? throw new Refusal("unknown achievement " + id);
			JsonArray collected = Arr(st, "collectedAchievements");
			if (collected.FirstOrNull(n => (string)n == id) != null) throw new Refusal("already collected " + id);
			collected.Add(id);
			AddItem(st, "premium", Int(a, "Reward"));
			break;
		}
		case "collectTreasure":
		{
			JsonObject poi = PoiAt(st, Str(convoy, "currentNode"), "treasure") ?? throw new Refusal("no treasure here");
			AddLoot(st, Str(poi, "lootBoxId"));
			Pois(st).Remove(poi);
			break;
		}
		case "collectProductionByUid":
		{
			JsonObject poi = Find(Pois(st), "uid", Str(cmd, "productionUid")) ?? throw new Refusal("no production " + Str(cmd, "productionUid"));
			JsonObject prod = Production(poi);
			int amount = Int(cmd, "amount");
			int trueAmount = TrueAmount(poi, prod);
			if (amount <= 0 || amount > trueAmount && Int(cmd, "maxPremium") <= 0) throw new Refusal("cannot collect " + amount); // premium buys what is not there yet
			Spend(wallet, Int(cmd, "maxPremium"));
			if (trueAmount >= Int(prod, "MaxCapacity")) poi["amountAtTS"] = Now();
			poi["amount"] = Math.Max(0, trueAmount - amount);
			AddItem(st, Str(prod, "ProducedResource"), amount);
			foreach (var (item, cost) in Pairs(Str(prod, "CollectionCost")))
				RemoveItem(st, item, cost);
			break;
		}
		case "upgradeProductionByUid":
		{
			JsonObject poi = Find(Pois(st), "uid", Str(cmd, "productionUid")) ?? throw new Refusal("no production " + Str(cmd, "productionUid"));
			JsonObject prod = Production(poi);
			int premium = 0; // premium buys what is missing, as ConfigRecipeItem.GetRequiredPremium prices it
			foreach (var (item, cost) in Pairs(Str(prod, "UpgradeCost")))
				premium += (int)MathF.Ceiling(Math.Max(0, cost - Have(st, item)) * (float)Num(Row("Items", item), "PremiumPrice"));
			if (premium > Int(cmd, "maxPremium")) throw new Refusal("not enough resources for " + premium + " premium");
			Spend(wallet, Int(cmd, "maxPremium"));
			foreach (var (item, cost) in Pairs(Str(prod, "UpgradeCost")))
				RemoveItem(st, item, cost);
			poi["level"] = Int(poi, "level") + 1;
			poi["amountAtTS"] = Now();
			poi["amount"] = Int(Production(poi), "MaxCapacity");
			break;
		}
		case "startBattleByUid":
		{
			string uid = Str(cmd, "battleUid");
			JsonObject poi = Find(Pois(st), "uid", uid) ?? Find(Pois(st), "battleId", uid) ?? PoiAt(st, Str(convoy, "currentNode"), null);
			if (poi == null || Str(poi, "nodeId") != Str(convoy, "currentNode")) throw new Refusal("no battle here");
			result["battlePoiUid"] = Str(poi, "uid");
			break;
		}
		case "finishBattle":
		{
			JsonObject poi = PoiAt(st, Str(convoy, "currentNode"), null);
			foreach (JsonNode uid in Arr(cmd, "destroyedVehicleUids"))
			{
				JsonObject v = Find(Arr(Obj(st, "garage"), "vehicles"), "id", (string)uid);
				if (v != null) { v["health"] = 0; v["lastRepairAtTS"] = Now(); }
			}
			if (Str(cmd, "result") == "won" && poi != null)
			{
				AddLoot(st, Str(poi, "lootBoxId"));
				AddItem(st, "coins", Int(poi, "coins"));
				AddItem(st, "xp", Int(poi, "xp"));
				st["fame"] = Int(st, "fame") + Int(poi, "fame");
				st["battles_won"] = Int(st, "battles_won") + 1; // an Achievements counter
				foreach (JsonNode m in Arr(st, "missions"))
				{
					string[] tasks = Tasks(m);
					int current = Int(m, "currentTask");
					if (current < tasks.Length && Str(Row("Tasks", tasks[current].Trim()), "BattleReq") == Str(poi, "battleId"))
					{
						m["currentTask"] = current + 1;
						m["isCompleted"] = tasks.Length <= current + 1;
					}
				}
				Pois(st).Remove(poi);
			}
			break;
		}
		default: // any other command is acknowledged; its OnResponse reads nothing more
			break;
		}
	}

	static void Spend(JsonObject wallet, int premium)
	{
		if (premium < 0 || Int(wallet, "premium") < premium) throw new Refusal("not enough premium");
		wallet["premium"] = Int(wallet, "premium") - premium;
	}

	// `from`, else the nearest node to it along the roads, whose nodeType `holds` it
	string Nearest(string from, Func<string, bool> holds)
	{
		JsonNode map = ReadData("streetmap.json")["data"];
		List<string> near = new List<string> { from };
		for (int i = 0; i < near.Count; i++)
		{
			if (holds(Str(Find((JsonArray)map["nodes"], "id", near[i]), "nodeType"))) return near[i];
			foreach (JsonNode road in (JsonArray)map["connections"])
			{
				JsonArray ends = (JsonArray)road["nodes"];
				string other = (string)ends[0] == near[i] ? (string)ends[1] : (string)ends[1] == near[i] ? (string)ends[0] : null;
				if (other != null && !near.Contains(other)) near.Add(other);
			}
		}
		throw new Refusal("no node near " + from + " holds it");
	}

	static JsonArray Pois(JsonObject st) { return Arr(Obj(st, "pointsOfInterest"), "pois"); }

	// first POI at the node of the given type, or the first enemy (ambush, rival, pve, revenge) for null
	static JsonObject PoiAt(JsonObject st, string node, string type)
	{
		foreach (JsonNode n in Pois(st))
		{
			string t = Str(n, "poiType");
			if (Str(n, "nodeId") == node && (type == null ? !string.IsNullOrEmpty(Str(n, "battleId")) : t == type)) return (JsonObject)n;
		}
		return null;
	}

	static JsonObject Vehicle(JsonObject st, string id)
	{
		JsonArray vehicles = Arr(Obj(st, "garage"), "vehicles");
		return Find(vehicles, "id", id) ?? Find(vehicles, "vehicleId", id) ?? throw new Refusal("no vehicle " + id);
	}

	static JsonObject Mission(JsonObject st, string uid)
	{
		return Find(Arr(st, "missions"), "uid", uid) ?? throw new Refusal("no mission " + uid);
	}

	// a mission's task ids, in order
	string[] Tasks(JsonNode mission)
	{
		return Str(Row("Missions", Str(mission, "missionId")), "Tasks").Split(',');
	}

	JsonObject Production(JsonObject poi)
	{
		foreach (JsonNode row in m_configs["Production"])
			if (Str(row, "ID") == Str(poi, "productionId") && Int(row, "Level") == Int(poi, "level")) return (JsonObject)row;
		throw new Refusal("no production config " + Str(poi, "productionId") + " level " + Int(poi, "level"));
	}

	static int TrueAmount(JsonObject poi, JsonObject prod)
	{
		int produced = (Now() - Int(poi, "amountAtTS")) / Math.Max(1, Int(prod, "ProductionTime")) * Int(prod, "ProducedAmount");
		return Math.Min(Int(prod, "MaxCapacity"), Int(poi, "amount") + Math.Max(0, produced));
	}

	static void SetEquipped(JsonObject vehicle, string kind, string item)
	{
		foreach (JsonNode slot in Arr(vehicle, "slots"))
		{
			if (!(slot[kind] is JsonArray list)) continue;
			if (list.Count == 0) list.Add(item);
			else list[0] = item;
			return;
		}
	}

	static string BaseId(string id)
	{
		int dot = id.IndexOf('.');
		return dot < 0 ? id + "." : id.Substring(0, dot + 1);
	}

	void AddLoot(JsonObject st, string lootBoxId)
	{
		JsonObject box = Row("LootBoxes", lootBoxId);
		if (box == null) return;
		for (int i = 1; i <= 3; i++)
			if (!string.IsNullOrEmpty(Str(box, "ItemID_" + i))) AddItem(st, Str(box, "ItemID_" + i), Int(box, "ItemAmount_" + i));
	}

	// as GameCollectRecipeCommand.AddItems: a new level replaces the older levels of the same item
	void CollectOutputs(JsonObject st, string output)
	{
		List<(string id, int amount)> outputs = Pairs(output);
		JsonObject vehicle = null;
		foreach (var (id, amount) in outputs)
			if (Row("Vehicles", id) != null) { AddItem(st, id, amount); vehicle = Vehicle(st, id); }
		JsonArray slots = Arr(Obj(st, "inventory"), "slots");
		foreach (var (id, amount) in outputs)
		{
			if (Row("Vehicles", id) != null) continue;
			AddItem(st, id, amount);
			JsonObject slot = Find(slots, "id", id);
			if (slot == null) continue;
			string kind = Row("Weapons", id) != null ? "weapon" : Row("Abilities", id) != null ? "ability" : null;
			if (vehicle != null && kind != null) { SetEquipped(vehicle, kind, id); slot["used"] = 1; }
			foreach (JsonNode other in slots.ToArray())
				if (kind != null && Str(other, "id") != id && BaseId(Str(other, "id")) == BaseId(id)) RemoveItem(st, Str(other, "id"), 1);
		}
	}

	int Have(JsonObject st, string id)
	{
		switch (id)
		{
		case "coins": return Int(st["wallet"], "coins");
		case "premium": return Int(st["wallet"], "premium");
		case "fuel": return Int(st["convoy"], "fuel");
		case "xp": return Int(st, "xp");
		}
		return Int(Find(Arr(Obj(st, "inventory"), "slots"), "id", id), "amount");
	}

	// as StateInventory.AddItemInternal; a vehicle also joins the garage
	void AddItem(JsonObject st, string id, int amount)
	{
		switch (id)
		{
		case "coins": st["wallet"]["coins"] = Int(st["wallet"], "coins") + amount; return;
		case "premium": st["wallet"]["premium"] = Int(st["wallet"], "premium") + amount; return;
		case "fuel": st["convoy"]["fuel"] = Int(st["convoy"], "fuel") + amount; return;
		case "xp":
			st["xp"] = Int(st, "xp") + amount;
			foreach (JsonNode l in m_configs["PlayerLevels"])
				if (Int(l, "XP") <= Int(st, "xp") && Int(l, "Level") > Int(st, "level")) st["level"] = Int(l, "Level");
			return;
		}
		if (amount == 0) return;
		JsonObject inventory = Obj(st, "inventory");
		inventory["used"] = Int(inventory, "used") + amount;
		JsonObject slot = Find(Arr(inventory, "slots"), "id", id);
		if (slot == null) Arr(inventory, "slots").Add(slot = new JsonObject { ["id"] = id, ["amount"] = 0, ["used"] = 0 });
		slot["amount"] = Math.Max(0, Int(slot, "amount") + amount);
		JsonObject config = Row("Vehicles", id);
		JsonArray vehicles = Arr(Obj(st, "garage"), "vehicles");
		if (config != null && Find(vehicles, "vehicleId", id) == null)
		{
			int health = Int(config, "Health");
			JsonArray weapon = new JsonArray();
			if (!string.IsNullOrEmpty(Str(config, "DefaultWeapon"))) weapon.Add(Str(config, "DefaultWeapon"));
			vehicles.Add(new JsonObject { ["id"] = NewUid("veh"), ["vehicleId"] = id, ["health"] = health, ["maxHealth"] = health, ["lastRepairAtTS"] = Now(),
				["slots"] = new JsonArray(new JsonObject { ["weapon"] = weapon }, new JsonObject { ["ability"] = new JsonArray() }) });
		}
	}

	static void RemoveItem(JsonObject st, string id, int amount)
	{
		switch (id)
		{
		case "coins": st["wallet"]["coins"] = Math.Max(0, Int(st["wallet"], "coins") - amount); return;
		case "premium": st["wallet"]["premium"] = Math.Max(0, Int(st["wallet"], "premium") - amount); return;
		case "fuel": st["convoy"]["fuel"] = Math.Max(0, Int(st["convoy"], "fuel") - amount); return;
		case "xp": st["xp"] = Math.Max(0, Int(st, "xp") - amount); return;
		}
		JsonObject inventory = Obj(st, "inventory");
		inventory["used"] = Int(inventory, "used") - amount;
		JsonObject slot = Find(Arr(inventory, "slots"), "id", id);
		if (slot == null) Arr(inventory, "slots").Add(slot = new JsonObject { ["id"] = id, ["amount"] = 0, ["used"] = 0 });
		slot["amount"] = Math.Max(0, Int(slot, "amount") - amount);
	}
}

static class JsonArrayExtensions
{
	public static JsonNode FirstOrNull(this JsonArray a, Func<JsonNode, bool> test)
	{
		foreach (JsonNode n in a)
			if (test(n)) return n;
		return null;
	}

	public static JsonNode[] ToArray(this JsonArray a)
	{
		JsonNode[] r = new JsonNode[a.Count];
		for (int i = 0; i < r.Length; i++) r[i] = a[i];
		return r;
	}
}
