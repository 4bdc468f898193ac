// Stand-in for MiniJSON (Facebook.MiniJSON and the VK plugin's copy), written from the game's calls.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null; null for bad JSON.</summary>
		public static object Deserialize(string json) => StandIns.MiniJson.Deserialize(json);
	}
}

namespace com.playGenesis.VkUnityPlugin.MiniJSON
{
	public static class Json
	{
		/// <summary>Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null; null for bad JSON.</summary>
		public static object Deserialize(string json) => StandIns.MiniJson.Deserialize(json);
	}
}

namespace StandIns
{
	/// <summary>MiniJSON's object model read with Newtonsoft.Json (text kept as written: no dates are parsed).</summary>
	internal static class MiniJson
	{
		internal static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				var token = JToken.ReadFrom(reader);
				while (reader.Read()) if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after the JSON value");
				return token;
			}
		}

		internal static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return Convert(Parse(json)); }
			catch (JsonException) { return null; }
		}

		internal static object Convert(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in ((JObject)t).Properties()) d[p.Name] = Convert(p.Value);
					return d;
				case JTokenType.Array:
					var l = new List<object>();
					foreach (var e in t) l.Add(Convert(e));
					return l;
				case JTokenType.Integer:
					var v = ((JValue)t).Value;
					return v is long n ? n : (object)System.Convert.ToDouble(v);
				case JTokenType.Float: return (double)t;
				case JTokenType.Boolean: return (bool)t;
				case JTokenType.Null: case JTokenType.Undefined: return null;
				default: return t.ToString();
			}
		}
	}
}
