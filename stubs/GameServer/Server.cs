// Sessions, players and the request loop of the server stand-in.
//
// Player state: one JSON object per player (Data/newplayer.json for a new one), sent to the client
// as JsonDiff deltas ("playerStateDelta"): authenticate sends the diff from {} (the whole state),
// every other command the diff of the change it made. Keys are the State* classes' field names
// without "m_" (read case-insensitively), root keys the StateData members:
//   name, level, xp, fame, tutorialState (string), activeTutorials, completedTutorials,
//   collectedAchievements (string arrays), serverTS (server time of the last answer, unix seconds),
//   nextDailyTradeAtTS, nextDailyFightAtTS, nextAdAvailableAtTS (for the SecondsToNext* members),
//   battles_won, items_sold (no member: the counters the Achievements rows name, read from the JSON),
//   wallet {coins, premium}, convoy {currentNode, fuel, nextFuelDropAtTS, drivers [{slotIdx, driverId, vehicleId}]},
//   garage {capacity, vehicles [{id, vehicleId, health, maxHealth, lastRepairAtTS, slots [{weapon|ability|equipment: [ids]}]}]},
//   inventory {capacity, used, slots [{id, amount, used}]}, crafting {recipes [{uid, recipeId, finishedAtTS}]},
//   missions [{uid, missionId, currentTask, isCompleted}],
//   pointsOfInterest {pois [{uid, nodeId, poiType, name, level, battleId, battleType, combatMapId, lootBoxId,
//     enemyGroups, fame, xp, coins, productionId, amount, amountAtTS}]}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

partial class Server
{
	class Player
	{
		public string Uid;
		public string Secret;
		public JsonObject State;
		public HashSet<string> Seen = new HashSet<string>();
	}

	class Refusal : Exception
	{
		public Refusal(string message) : base(message) { }
	}

	readonly string m_dataDir;
	readonly Dictionary<string, Player> m_playersByKey = new Dictionary<string, Player>();
	readonly Dictionary<string, Player> m_sessions = new Dictionary<string, Player>();
	int m_nextUid = 1;

	public Server(string dataDir)
	{
		m_dataDir = dataDir;
		LoadConfigs();
	}

	public static JsonObject Error(string message)
	{
		return new JsonObject { ["cmdResults"] = new JsonArray(new JsonObject { ["err"] = message }) };
	}

	JsonNode ReadData(string file)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(m_dataDir, file)));
	}

	static int Now()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	string NewUid(string prefix)
	{
		return prefix + (m_nextUid++) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public JsonObject Answer(JsonObject request)
	{
		JsonArray cmds = request["cmds"] as JsonArray;
		if (cmds == null)
			return Error("no cmds");
		Player player = null;
		string session = (string)request["session"]?.AsValue();
		if (session != null && !m_sessions.TryGetValue(session, out player))
			return Error("invalid session");

		JsonArray results = new JsonArray();
		foreach (JsonNode node in cmds)
		{
			JsonObject cmd = node as JsonObject;
			JsonObject result = new JsonObject();
			if (cmd?["seq"] != null)
				result["seq"] = cmd["seq"].DeepClone();
			string name = (string)cmd?["cmd"];
			try
			{
				if (name == "authenticate")
				{
					player = Authenticate(cmd, result);
				}
				else if (player == null)
				{
					throw new Refusal("no valid session");
				}
				else
				{
					JsonObject before = (JsonObject)player.State.DeepClone();
					player.State["serverTS"] = Now();
					result["cmdResponse"] = name;
					Run(player, name, cmd, result);
					if (name == "saveTutorialState") before["tutorialState"] = player.State["tutorialState"]?.DeepClone(); // the client set it already: no delta
					result["playerStateDelta"] = JsonDiff.Delta(before, player.State) ?? new JsonObject { ["operations"] = new JsonArray() }; // the client reads its state anew on each answer
				}
			}
			catch (Exception ex) when (ex is Refusal || ex is InvalidOperationException || ex is FormatException || ex is NullReferenceException)
			{
				result.Remove("cmdResponse");
				result.Remove("playerStateDelta");
				result["err"] = ex.Message;
				results.Add(result);
				Console.WriteLine("refused " + name + ": " + ex.Message);
				break; // the client drops the connection on any err
			}
			results.Add(result);
		}
		return new JsonObject { ["cmdResults"] = results };
	}

	Player Authenticate(JsonObject cmd, JsonObject result)
	{
		string key = Str(cmd, "keyID");
		string secret = Str(cmd, "secret");
		if (string.IsNullOrEmpty(key))
			throw new Refusal("missing keyID");
		if (Num(cmd, "buildNumber") < double.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_MIN_BUILD") ?? "0")) // an older build is sent to the store
		{
			result["debug"] = new JsonObject { ["updateUrl"] = "https://play.google.com/store" };
			throw new Refusal("build too old");
		}
		if (!m_playersByKey.TryGetValue(key, out Player player))
		{
			player = new Player { Uid = "player" + m_nextUid++, Secret = secret, State = (JsonObject)ReadData("newplayer.json") };
			foreach (JsonNode v in Arr(Obj(player.State, "garage"), "vehicles"))
				v["lastRepairAtTS"] = Now();
			m_playersByKey[key] = player;
		}
		else if (player.Secret != secret)
		{
			throw new Refusal("wrong secret");
		}
		player.State["serverTS"] = Now();
		string session = Guid.NewGuid().ToString("N");
		m_sessions[session] = player;
		result["cmdResponse"] = "authenticate";
		result["playerUid"] = player.Uid;
		result["session"] = session;
		result["playerStateDelta"] = JsonDiff.Delta(new JsonObject(), player.State);
		return player;
	}

	// small JSON helpers
	static string Str(JsonNode o, string key) { JsonNode v = o?[key]; return v is JsonValue jv && jv.TryGetValue(out string s) ? s : v?.ToJsonString(); }
	static int Int(JsonNode o, string key) { return (int)Num(o, key); }
	static double Num(JsonNode o, string key)
	{
		if (!(o?[key] is JsonValue v)) return 0;
		if (v.TryGetValue(out int i)) return i;
		if (v.TryGetValue(out double d)) return d;
		if (v.TryGetValue(out string s)) return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		return v.TryGetValue(out bool b) && b ? 1 : 0;
	}
	static JsonObject Obj(JsonNode o, string key) { return o[key] as JsonObject ?? throw new Refusal("state has no " + key); }
	static JsonArray Arr(JsonNode o, string key) { return o[key] as JsonArray ?? throw new Refusal("state has no " + key); }
	static JsonObject Find(JsonArray a, string key, string value)
	{
		foreach (JsonNode n in a)
			if (n is JsonObject o && Str(o, key) == value) return o;
		return null;
	}
}
