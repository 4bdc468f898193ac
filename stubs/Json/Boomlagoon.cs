// Stand-in for Boomlagoon.JSON, written from the game's calls.
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	/// <summary>A parsed JSON object; Parse gives null for text that is not a JSON object.</summary>
	public class JSONObject
	{
		readonly JObject _o;
		JSONObject(JObject o) { _o = o; }

		public static JSONObject Parse(string jsonString)
		{
			try { return StandIns.MiniJson.Parse(jsonString) is JObject o ? new JSONObject(o) : null; }
			catch (Newtonsoft.Json.JsonException) { return null; }
		}

		public bool ContainsKey(string key) => _o.ContainsKey(key);
		public string GetString(string key) => (string)_o[key];
		public double GetNumber(string key) => (double)_o[key];
		public bool GetBoolean(string key) => (bool)_o[key];
		public JSONObject GetObject(string key) => _o[key] is JObject o ? new JSONObject(o) : null;
		public override string ToString() => _o.ToString(Newtonsoft.Json.Formatting.None);
	}
}
