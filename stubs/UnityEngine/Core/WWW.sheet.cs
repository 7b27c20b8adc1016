// Stand-in for the machine's name lookup: UNITY_WWW_REWRITE="prefix=replacement" sends a request whose address starts with prefix to replacement instead.
using System;

namespace UnityEngine
{
	public partial class WWW
	{
		static string Rewrite(string url)
		{
			string[] rule = Environment.GetEnvironmentVariable("UNITY_WWW_REWRITE")?.Split('=', 2);
			return rule?.Length == 2 && url.StartsWith(rule[0]) ? rule[1] + url.Substring(rule[0].Length) : url;
		}
	}
}
