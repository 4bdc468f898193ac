// Stand-in for SimpleJSON, written from the game's calls.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON) => new JSONNode(StandIns.MiniJson.Parse(aJSON));
	}

	/// <summary>A node of parsed JSON: a missing key or index gives an empty node.</summary>
	public class JSONNode
	{
		readonly JToken _t;
		internal JSONNode(JToken t) { _t = t; }

		public JSONNode this[string aKey] => new JSONNode(_t is JObject o ? o[aKey] : null);
		public JSONNode this[int aIndex] => new JSONNode(_t is JArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);
		public int Count => _t is JContainer c ? c.Count : 0;
		public string Value => _t == null || _t.Type == JTokenType.Null ? "" : _t is JValue v ? System.Convert.ToString(v.Value, CultureInfo.InvariantCulture) : _t.ToString();
		public int AsInt => int.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var i) ? i : (int)AsDouble;
		public float AsFloat => (float)AsDouble;
		public double AsDouble => double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0;
		public bool AsBool => bool.TryParse(Value, out var b) ? b : !string.IsNullOrEmpty(Value);
		public override string ToString() => _t?.ToString(Newtonsoft.Json.Formatting.None) ?? "";
	}
}
