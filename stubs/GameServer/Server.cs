// The game server stand-in: an HttpListener on 127.0.0.1 that answers the game's .php endpoints from data.json.
namespace GameServer
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Text.Encodings.Web;
	using System.Text.Json;
	using System.Text.Json.Nodes;
	using System.Threading.Tasks;

	public class Server
	{
		// One request as a handler sees it. account is set when the token is one this server issued.
		public class Request
		{
			public string name, token, deviceId, newToken;
			public JsonObject body, account;
			public HttpListenerRequest http;
		}

		// Thrown by a handler to answer an error code instead of items.
		public class Fail : Exception
		{
			public int code;
			public Fail(int code, string message) : base(message) { this.code = code; }
		}

		public JsonArray accounts;
		public JsonObject data;
		public string Url { get; private set; }
		public readonly Dictionary<string, Func<Request, JsonObject>> handlers;
		readonly Dictionary<string, JsonObject> tokens = new Dictionary<string, JsonObject>();
		readonly object sync = new object();
		HttpListener listener;

		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		Server(string dataPath)
		{
			string text = File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
			data = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();
			accounts = data["accounts"] as JsonArray;
			if (accounts == null) data["accounts"] = accounts = new JsonArray();
			handlers = new Dictionary<string, Func<Request, JsonObject>>
			{
				["get_ver.php"] = r => (JsonObject)data["versions"].DeepClone(),
				["get_localization.php"] = r => new JsonObject { ["localizations"] = data["localizations"]?.DeepClone() ?? new JsonArray() },
				["get_game_datas.php"] = r => (JsonObject)data["tables"].DeepClone(),
				["login_v2.php"] = Login,
				["set_email.php"] = r => { Account(r)["email"] = Str(r.body["email"]); return new JsonObject(); },
				["set_save_data.php"] = r => { Account(r)["saveData"] = Str(r.body["saveData"]); return new JsonObject(); },
				["get_ranklist_v3.php"] = r => new JsonObject { ["ranks"] = new JsonArray(Ranks(r).Select(Row).ToArray()) },
				["get_rank_v3.php"] = r => {
					JsonObject rank = Row(Ranks(r).First(row => Num(row["playerId"]) == Num(r.body["playerId"])));
					rank["__type"] = "Datas.Rank";
					rank["type"] = Str(r.body["type"]);
					return new JsonObject { ["rank"] = rank };
				},
				["get_world_boss_ranks_simple.php"] = r => handlers["get_world_boss_ranks.php"](r),
				["get_rewardlist_v2.php"] = r => new JsonObject { ["rankRewards"] = data["rankRewards"][Str(r.body["type"])].DeepClone() },
				["get_world_boss_infos.php"] = r => new JsonObject { ["worldBossInfos"] = new JsonArray(data["worldBosses"].AsArray().Select(b => (JsonNode)BossInfo(r, (JsonObject)b)).ToArray()) },
				["get_world_boss_ranks.php"] = r => new JsonObject { ["worldBossRanks"] = new JsonArray(BossRanks(r, Boss(r)).OrderByDescending(row => Num(row["point"])).Select(row => (JsonNode)row).ToArray()) },
				["set_world_boss_rank.php"] = SetWorldBossRank,
				["set_recommender.php"] = r => {
					Account(r);
					var named = FindAccount("playerId", Str(r.body["userName"])) ?? throw new Fail(global::ErrorCode.RecommenderNotExist, "no such user");
					return new JsonObject { ["recommender"] = Num(named["playerId"]) };
				},
			};
		}

		public static Server Start(int port = 0, string dataPath = null)
		{
			var s = new Server(dataPath);
			for (int attempt = 0; ; attempt++)
			{
				int p = port != 0 ? port : FreePort();
				var l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try { l.Start(); }
				catch (HttpListenerException) when (port == 0 && attempt < 5) { l.Close(); continue; }
				s.listener = l;
				s.Url = "http://127.0.0.1:" + p + "/";
				break;
			}
			Task.Run(s.Loop);
			return s;
		}

		static int FreePort()
		{
			var t = new TcpListener(IPAddress.Loopback, 0);
			t.Start();
			int p = ((IPEndPoint)t.LocalEndpoint).Port;
			t.Stop();
			return p;
		}

		public void Stop()
		{
			try { listener?.Close(); } catch (Exception) { }
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { if (!listener.IsListening) return; continue; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			try
			{
				var q = ctx.Request;
				string name = q.Url.AbsolutePath.Trim('/');
				Func<Request, JsonObject> handler;
				if (!handlers.TryGetValue(name, out handler))
				{
					Send(ctx, 404, "text/plain; charset=utf-8", "unknown endpoint: " + name, null);
					return;
				}
				string body;
				using (var reader = new StreamReader(q.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				var r = new Request { name = name, http = q, token = q.Headers["token"] ?? "" };
				var reply = new JsonObject { ["now"] = DateTime.UtcNow.ToString("o"), ["errorCode"] = 0, ["errorMessage"] = "", ["items"] = new JsonObject() };
				try
				{
					lock (sync)
					{
						string md5 = Verify(r, q.Headers["subToken"]);
						if (md5 != global::Security.Md5(body)) throw new Fail(301, "request signature mismatch");
						try { r.body = body.Trim().Length == 0 ? new JsonObject() : JsonNode.Parse(body).AsObject(); }
						catch (Exception) { throw new Fail(400, "bad request body"); }
						reply["items"] = handler(r) ?? new JsonObject();
					}
				}
				catch (Fail f) { reply["errorCode"] = f.code; reply["errorMessage"] = f.Message; }
				catch (Exception e) { reply["errorCode"] = 500; reply["errorMessage"] = "server error: " + e.Message; }
				string text = reply.ToJsonString(jsonOptions);
				string key = r.newToken ?? r.token;
				string subToken = global::Security.AES_encrypt((r.deviceId ?? "") + ":" + global::Security.Md5(text), key);
				Send(ctx, 200, "application/json; charset=utf-8", text, h => { h["SubToken"] = subToken; if (r.newToken != null) h["Token"] = r.newToken; });
			}
			catch (Exception)
			{
				try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
			}
		}

		// Reads the device id from subToken (AES of "deviceId:md5(body)" with the token) and checks the token.
		// Returns the MD5 part.
		string Verify(Request r, string subToken)
		{
			string plain;
			try { plain = global::Security.AES_decrypt(subToken ?? "", r.token); }
			catch (Exception) { throw new Fail(300, "login expired"); }
			int colon = plain.LastIndexOf(':');
			if (colon < 0) throw new Fail(300, "login expired");
			r.deviceId = plain.Substring(0, colon);
			tokens.TryGetValue(r.token, out r.account);
			// The version and the translations come before any login. Elsewhere an unknown token expires the
			// login, and the reply's Token puts the client back on its device id for the next login.
			if (r.account == null && r.token != r.deviceId && r.name != "get_ver.php" && r.name != "get_localization.php")
			{
				r.newToken = r.deviceId;
				throw new Fail(300, "login expired");
			}
			return plain.Substring(colon + 1);
		}

		static void Send(HttpListenerContext ctx, int status, string type, string text, Action<WebHeaderCollection> headers)
		{
			var res = ctx.Response;
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			res.StatusCode = status;
			res.ContentType = type;
			res.ContentEncoding = Encoding.UTF8;
			headers?.Invoke(res.Headers);
			res.ContentLength64 = bytes.Length;
			res.OutputStream.Write(bytes, 0, bytes.Length);
			res.Close();
		}

		// The account bound to the request's issued token; a device-id token is not enough.
		public static JsonObject Account(Request r)
		{
			return r.account ?? throw new Fail(300, "login expired");
		}

		// World bosses: times relative to the server's start, the player's own rank entry kept per account,
		// "player" as finder or winner meaning the asking player.
		readonly DateTime started = DateTime.UtcNow;

		JsonObject Boss(Request r)
		{
			return data["worldBosses"].AsArray().Select(b => (JsonObject)b).FirstOrDefault(b => Num(b["id"]) == Num(r.body["infoId"]));
		}

		List<JsonObject> BossRanks(Request r, JsonObject boss)
		{
			JsonObject own = Account(r);
			var ranks = boss["ranks"].AsArray().Select(row => (JsonObject)row).ToList();
			if (!ranks.Any(row => Num(row["playerId"]) == Num(own["playerId"])))
			{
				var mine = (JsonObject)(boss["playerRank"]?.DeepClone() ?? new JsonObject { ["battle"] = 0, ["killRate"] = 0 });
				mine["playerId"] = Num(own["playerId"]);
				mine["userName"] = Str(own["playerId"]);
				mine["minutesAgo"] = 0;
				boss["ranks"].AsArray().Add(mine);
				ranks.Add(mine);
			}
			long finder = Str(boss["finder"]) == "player" ? Num(own["playerId"]) : Num(boss["finder"]);
			return ranks.Select(row => {
				JsonObject rank = Row(row);
				rank["__type"] = "Datas.WorldBossRank";
				rank["point"] = (long)((Num(row["playerId"]) == finder ? 1000 : 0) * Dbl(boss["pointRate"]) + Num(row["battle"]) * 10 * Dbl(boss["pointRate"]) + Dbl(row["killRate"]) * 10 * Dbl(boss["pointRate"]));
				return rank;
			}).ToList();
		}

		JsonObject BossInfo(Request r, JsonObject boss)
		{
			long own = Num(Account(r)["playerId"]);
			List<JsonObject> ranks = BossRanks(r, boss);
			return new JsonObject
			{
				["__type"] = "Datas.WorldBossInfo", ["id"] = Num(boss["id"]), ["bossCode"] = Str(boss["bossCode"]), ["level"] = Num(boss["level"]),
				["equipGrade"] = Num(boss["equipGrade"]), ["pointRate"] = Dbl(boss["pointRate"]), ["jewelRate"] = Dbl(boss["jewelRate"]), ["jewelType"] = Str(boss["jewelType"]),
				["finderId"] = Str(boss["finder"]) == "player" ? own : Num(boss["finder"]), ["finderName"] = Str(boss["finder"]) == "player" ? own.ToString() : ranks.FirstOrDefault(x => Num(x["playerId"]) == Num(boss["finder"]))?["userName"]?.ToString() ?? Str(boss["finder"]),
				["winnerId"] = Str(boss["winner"]) == "player" ? own : Num(boss["winner"]), ["isCompleted"] = boss["isCompleted"]?.GetValue<bool>() ?? false,
				["progress"] = Math.Min(100, ranks.Sum(x => Dbl(x["killRate"])) * 100 / Num(boss["killsToComplete"])),
				["endTime"] = started.AddMinutes(Num(boss["endMinutesFromNow"])).ToString("o"), ["worldBossRank"] = ranks.First(x => Num(x["playerId"]) == own),
			};
		}

		// start: one more battle (UpdatedData for an unknown or completed boss, WorldBossTimeOver once it
		// ended, OverBattleCount past maxBattle); end: the battle's kill rate.
		JsonObject SetWorldBossRank(Request r)
		{
			JsonObject boss = Boss(r);
			if (boss == null || (boss["isCompleted"]?.GetValue<bool>() ?? false)) throw new Fail(global::ProtocolError.UpdatedData, "updated data");
			if (DateTime.UtcNow >= started.AddMinutes(Num(boss["endMinutesFromNow"]))) throw new Fail(global::ProtocolError.WorldBossTimeOver, "time over");
			BossRanks(r, boss);
			JsonObject mine = boss["ranks"].AsArray().Select(row => (JsonObject)row).First(row => Num(row["playerId"]) == Num(Account(r)["playerId"]));
			if (Str(r.body["type"]) == "start")
			{
				if (Num(mine["battle"]) >= Num(boss["maxBattle"])) throw new Fail(global::ProtocolError.OverBattleCount, "over battle count");
				mine["battle"] = Num(mine["battle"]) + 1;
			}
			else
				mine["killRate"] = Dbl(mine["killRate"]) + Dbl(r.body["killRate"]);
			mine["minutesAgo"] = 0;
			return new JsonObject();
		}

		// The ranks of the requested type, best first, with the player's own among them.
		List<JsonObject> Ranks(Request r)
		{
			JsonObject own = Account(r);
			var ranks = data["ranks"][Str(r.body["type"])].AsArray().Select(row => (JsonObject)row).ToList();
			if (!ranks.Any(row => Num(row["playerId"]) == Num(own["playerId"])))
				ranks.Add(new JsonObject { ["playerId"] = Num(own["playerId"]), ["userName"] = Str(own["playerId"]), ["point"] = 1000, ["win"] = 0, ["lose"] = 0, ["winStreak"] = 0, ["floor"] = 1, ["minutesAgo"] = 0, ["heroCodes"] = new JsonArray("H001") });
			return ranks.OrderByDescending(row => Num(row["point"])).ToList();
		}

		// A rank row as the client reads it: its save time from minutesAgo.
		static JsonObject Row(JsonObject row)
		{
			var copy = (JsonObject)row.DeepClone();
			copy["saveTime"] = DateTime.UtcNow.AddMinutes(-Num(row["minutesAgo"])).ToString("o");
			copy.Remove("minutesAgo");
			return copy;
		}

		static double Dbl(JsonNode n)
		{
			return double.Parse(n.ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string Str(JsonNode n)
		{
			return n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToString() ?? "";
		}

		public JsonObject FindAccount(string key, string value)
		{
			return accounts.OfType<JsonObject>().FirstOrDefault(a => Str(a[key]) == value);
		}

		public static long Num(JsonNode n)
		{
			return n is JsonValue v && v.TryGetValue(out long x) ? x : long.TryParse(Str(n), out x) ? x : 0;
		}

		long Max(string key)
		{
			return accounts.OfType<JsonObject>().Select(a => Num(a[key])).DefaultIfEmpty(0).Max();
		}

		JsonObject Login(Request r)
		{
			var a = r.body["account"] as JsonObject ?? throw new Fail(400, "no account");
			string social = Str(a["socialId"]), device = Str(a["deviceId"]);
			if (device.Length == 0) device = r.deviceId;
			var byDevice = FindAccount("deviceId", device);
			JsonObject acc;
			if (social.Length > 0)
			{
				acc = FindAccount("socialId", social);
				if (acc == null && byDevice != null && Str(byDevice["socialId"]).Length == 0)
				{
					acc = byDevice;
					acc["socialId"] = social;
				}
			}
			else
			{
				acc = byDevice;
				if (acc != null && Str(acc["socialId"]).Length > 0) throw new Fail(101, "account has a social id");
			}
			if (acc == null)
			{
				long id = Max("accountId") + 1;
				acc = new JsonObject
				{
					["accountId"] = id, ["playerId"] = Math.Max(Max("playerId"), 1000) + 1, ["socialId"] = social, ["deviceId"] = device,
					["email"] = "", ["debug"] = 0, ["mode"] = "normal", ["server"] = Str(data["defaultServer"]), ["saveData"] = null, ["lastLoginTime"] = "",
				};
				accounts.Add(acc);
			}
			if (Str(a["email"]).Length > 0) acc["email"] = Str(a["email"]);
			string old = Str(acc["lastLoginTime"]), now = DateTime.UtcNow.ToString("o");
			acc["lastLoginTime"] = now;
			r.newToken = Guid.NewGuid().ToString("N");
			tokens[r.newToken] = acc;
			r.account = acc;
			return new JsonObject
			{
				["accountId"] = Num(acc["accountId"]), ["playerId"] = Num(acc["playerId"]), ["debug"] = (int)Num(acc["debug"]),
				["mode"] = Str(acc["mode"]), ["saveData"] = acc["saveData"]?.DeepClone(), ["lastLoginTime"] = now, ["oldLastLoginTime"] = old, ["server"] = Str(acc["server"]),
			};
		}
	}
}
