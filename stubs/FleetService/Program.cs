// Stand-in for the fleet web service (Service1.svc): SOAP 1.1 over HTTPS on this machine, with the
// companies, users and equipment in fleet.json (read again on each call) and sessions, alerts and
// push tokens in memory. Each call prints one line: operation, user, reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MelsaTra.fleetService;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new FleetService(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "fleet.json")));
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<FleetService>("/Service1.svc", new SoapEncoderOptions(), SoapSerializer.DataContractSerializer);
app.Run();

class FleetService : IService1
{
	record Session(string User, string Company, string Os, string PushDeviceId);

	readonly string dataFile;
	readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	readonly Dictionary<string, string> pushTokens = new Dictionary<string, string>();
	readonly List<string> alerts = new List<string>();

	public FleetService(string dataFile) => this.dataFile = dataFile;

	JsonNode Company(string name) => JsonNode.Parse(File.ReadAllText(dataFile))["companies"].AsArray().FirstOrDefault(c => (string)c["name"] == name);

	string Reply(string operation, string user, string reply, string detail = "", string shown = null)
	{
		Console.WriteLine($"{operation} {user} {detail}-> {shown ?? reply}");
		return reply;
	}

	public string getConsumerKey(string username, string password, string appName, string os, string pushDeviceId)
	{
		lock (sessions)
		{
			var at = (username ?? "").IndexOf('@');
			var company = at < 0 ? null : Company(username.Substring(at + 1));
			var user = company?["users"].AsArray().FirstOrDefault(u => (string)u["name"] == username.Substring(0, at) && (string)u["password"] == password);
			if (user == null)
				return Reply("getConsumerKey", username, "inv");
			if (company["equipment"].AsArray().Count == 0)
				return Reply("getConsumerKey", username, "noVeh");
			foreach (var earlier in sessions.Where(s => s.Value.User == username).ToList())
				sessions.Remove(earlier.Key);
			var key = Guid.NewGuid().ToString("N");
			sessions[key] = new Session(username, (string)company["name"], os, pushDeviceId);
			return Reply("getConsumerKey", username, key, $"push={pushDeviceId} ");
		}
	}

	public string getLocations(string key)
	{
		lock (sessions)
		{
			if (key == null || !sessions.TryGetValue(key, out var session))
				return Reply("getLocations", "?", "inv");
			var equipment = Company(session.Company)["equipment"];
			return Reply("getLocations", session.User, equipment.ToJsonString(), shown: $"{equipment.AsArray().Count} items");
		}
	}

	public string AddNotification(string key, double lat, double lon, double met, string equipment, string equipmentId)
	{
		lock (sessions)
		{
			if (key == null || !sessions.TryGetValue(key, out var session))
				return Reply("AddNotification", "?", "inv");
			var detail = $"{equipment} {equipmentId} {met}m at {lat},{lon} ";
			if (!Company(session.Company)["equipment"].AsArray().Any(e => (string)e["type"] == equipment && (string)e["id"] == equipmentId))
				return Reply("AddNotification", session.User, "inv", detail);
			alerts.Add(detail);
			return Reply("AddNotification", session.User, "suc", detail);
		}
	}

	public string changePushToken(string key, string os, string token)
	{
		lock (sessions)
		{
			if (key == null || !sessions.TryGetValue(key, out var session))
				return Reply("changePushToken", "?", "inv");
			pushTokens[session.User] = token;
			return Reply("changePushToken", session.User, "suc", $"{os} token={token} ");
		}
	}
}
