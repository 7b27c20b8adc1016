/*
 * Enemy config made of an ID and an embedded vehicle configuration kept as a JSON string. The
 * string goes out through WriteAsJson and comes back in through SetupFromJson, and GetVehicle and
 * GetWeapon parse it again on each call to look up entries in ConfigData.
 */
using System;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

[Serializable]
public class ConfigEnemy : ConfigIfc, StreamedObjectIfc {
	#region members
	string								m_iD;
	string								m_vehicleConfig;
	#endregion
	#region imethods
	public ConfigEnemy() {
		// blank
	}
	public string ID {
		get { return m_iD; }
	}
	public string VehicleConfig {
		get { return m_vehicleConfig; }
	}
	public bool WriteAsJson(TextWriter writer) {
		// Double quotes are escaped so the nested JSON can sit inside a quoted string value.
		string value = m_vehicleConfig.Replace("\"", "\\\"");
		value = value.RemoveWhitespaceControl();
		writer.Write("{\"id\": \"" + m_iD + "\", \"vehicleConfig\": \"" + value + "\"}");
		return true;
	}
	public bool SetupFromJson(JSONValue jsonValue) {
		JSONObject obj = jsonValue.Obj;

		if (!obj.ContainsKey("id") || !obj.ContainsKey("vehicleConfig")) {
			return false;
		}
		m_iD = obj.GetString("id");
		// Every backslash is removed, which undoes the quote escaping added on write.
		m_vehicleConfig = obj.GetString("vehicleConfig").Replace("\\", string.Empty).RemoveWhitespaceControl();

		return true;
	}
	#endregion

	public ConfigVehicle GetVehicle() {
		JSONObject obj = JSONObject.Parse(m_vehicleConfig);
		return ConfigData.Inst.GetVehicle(obj.GetString("VehicleID"));
	}
	public ConfigWeapon GetWeapon() {
		JSONObject obj = JSONObject.Parse(m_vehicleConfig);
		return ConfigData.Inst.GetWeapon(obj.GetString("WeaponID"));
	}
}
