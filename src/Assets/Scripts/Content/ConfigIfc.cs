using System;
using System.Collections.Generic;

// what ConfigData keeps of every Config* row: its id
public interface ConfigIfc
{
	string ID { get; }
}

// ConfigData keeps its rows by id; its callers search them as lists
public static class ConfigIfcExtensions
{
	public static T Find<T>(this Dictionary<string, T> dict, Predicate<T> match) where T : ConfigIfc
	{
		foreach (T value in dict.Values)
		{
			if (match(value))
			{
				return value;
			}
		}
		return default(T);
	}

	public static List<T> FindAll<T>(this Dictionary<string, T> dict, Predicate<T> match) where T : ConfigIfc
	{
		return new List<T>(dict.Values).FindAll(match);
	}
}
