// The server side of the client's JsonDiff.cs (src/Assets/Game/Scripts/Common/JsonDiff.cs):
// { "operations": [ [op, path, value], ... ] }, op "+" adds an object key or appends to an array,
// "=" replaces, "-" removes (array elements only from the end). Path: keys and array indices.
using System.Collections.Generic;
using System.Text.Json.Nodes;

static class JsonDiff
{
	public static JsonObject Delta(JsonObject oldState, JsonObject newState)
	{
		JsonArray ops = new JsonArray();
		Diff(new List<JsonNode>(), oldState, newState, ops);
		return ops.Count == 0 ? null : new JsonObject { ["operations"] = ops };
	}

	static void Diff(List<JsonNode> path, JsonNode a, JsonNode b, JsonArray ops)
	{
		if (a is JsonObject oa && b is JsonObject ob)
		{
			foreach (KeyValuePair<string, JsonNode> kv in oa)
				if (!ob.ContainsKey(kv.Key)) Op(ops, "-", path, kv.Key, null);
			foreach (KeyValuePair<string, JsonNode> kv in ob)
			{
				if (!oa.TryGetPropertyValue(kv.Key, out JsonNode old)) Op(ops, "+", path, kv.Key, kv.Value);
				else Diff(With(path, kv.Key), old, kv.Value, ops);
			}
		}
		else if (a is JsonArray aa && b is JsonArray ab)
		{
			int common = System.Math.Min(aa.Count, ab.Count);
			for (int i = 0; i < common; i++) Diff(With(path, i), aa[i], ab[i], ops);
			for (int i = aa.Count - 1; i >= ab.Count; i--) Op(ops, "-", path, i, null);
			for (int i = aa.Count; i < ab.Count; i++) Op(ops, "+", path, i, ab[i]);
		}
		else if (!JsonNode.DeepEquals(a, b))
		{
			ops.Add(new JsonArray(JsonValue.Create("="), new JsonArray(Clone(path)), b?.DeepClone()));
		}
	}

	static void Op(JsonArray ops, string op, List<JsonNode> path, JsonNode last, JsonNode value)
	{
		ops.Add(new JsonArray(JsonValue.Create(op), new JsonArray(Clone(With(path, last))), value?.DeepClone()));
	}

	static List<JsonNode> With(List<JsonNode> path, JsonNode last)
	{
		List<JsonNode> p = new List<JsonNode>(path);
		p.Add(last);
		return p;
	}

	static JsonNode[] Clone(List<JsonNode> path)
	{
		JsonNode[] r = new JsonNode[path.Count];
		for (int i = 0; i < r.Length; i++) r[i] = path[i].DeepClone();
		return r;
	}
}
