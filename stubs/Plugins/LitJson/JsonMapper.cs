// Stand-in for LitJSON's JsonMapper (Unity plug-in copy, not the NuGet one), written from the game's callers.
// Parsing is System.Text.Json's; malformed text throws System.Text.Json.JsonException.
using System;
using System.Linq;
using System.Text.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		static readonly JsonDocumentOptions s_options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JsonData ToObject(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, s_options))
				return JsonData.From(doc.RootElement);
		}

		// JsonData and JsonData[] come from the tree; other types are filled by System.Text.Json (public fields too).
		public static T ToObject<T>(string json)
		{
			if (typeof(T) == typeof(JsonData)) return (T)(object)ToObject(json);
			if (typeof(T) == typeof(JsonData[]))
			{
				JsonData root = ToObject(json);
				if (root == null || !root.IsArray) throw new InvalidCastException("JSON text is not an array");
				return (T)(object)Enumerable.Range(0, root.Count).Select(i => root[i]).ToArray();
			}
			return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip });
		}
	}
}
