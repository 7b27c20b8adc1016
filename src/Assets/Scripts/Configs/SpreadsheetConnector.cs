using System.Reflection;
using LitJson;

public partial class SpreadsheetConnector
{
	// one sheet's rows into Config* objects added to the config data; a column is a field name without "m_"
	static void Parse<T>(JsonData[] data) where T : new()
	{
		for (int i = 0; i < data.Length; ++i)
		{
			T obj = new T();
			foreach (string column in data[i].Keys)
			{
				FieldInfo fieldInfo = typeof(T).GetField(ToFieldName(column), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
				if (fieldInfo != null)
				{
					AssignValue(fieldInfo, obj, data[i][column].ToString());
				}
				else
				{
					LogWarning("Parsing spreadsheet: in class " + typeof(T) + " - can't find field: " + column);
				}
			}
			ConfigManager.Instance.ConfigData.Add(obj);
		}
	}
}
