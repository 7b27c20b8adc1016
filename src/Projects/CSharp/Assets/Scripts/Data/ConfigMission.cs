/*
 * Holds a read-only mission entry: name, city, rewards, level range, prerequisite mission, icons,
 * description, type and a comma-separated list of task IDs. GetTask and GetNumTasks split that
 * list and resolve the task IDs through ConfigData.
 */
using LitJson;
using System;
using UnityEngine;

[System.Serializable]
public class ConfigMission : ConfigIfc
{
	public const int MaxTasks = 3;

	string m_iD;
	string m_name;
	string m_tasks;
	string m_city;
	string m_rewards;
	string m_levelRange;
	string m_prereqMissionID;
	string m_foregroundIcon;
	string m_backgroundIcon;
	string m_description;
	MissionType m_missionType = global::MissionType.Invalid;

    public ConfigMission()
    {
    }

	public string ID
	{
		get { return m_iD; }
	}

	public string Name
	{
		get { return m_name; }
	}

	/// <summary>
	/// Tasks is the only settable property, so the task list can be replaced after loading.
	/// </summary>
	public string Tasks
	{
		get { return m_tasks; }
		set { m_tasks = value; }
	}

	public string city
	{
		get { return m_city; }
	}

	public string Rewards
	{
		get { return m_rewards; }
	}

	public MissionType MissionType
	{
		get { return m_missionType; }
	}

	public string LevelRange
	{
		get { return m_levelRange; }
	}

	public string PrereqMissionID
	{
		get { return m_prereqMissionID; }
	}

	public string ForegroundIcon
    {
        get{ return m_foregroundIcon; }
    }

	public string BackgroundIcon
    {
        get{ return m_backgroundIcon; }
    }

	public string Description
    {
        get{ return m_description; }
    }

	/// <summary>
	/// Splits the list again on every call, and m_tasks must not be null. On "t1, t2", GetTask(1)
	/// trims " t2" and looks up "t2". An index outside the list returns null.
	/// </summary>
	public ConfigTask GetTask(int index)
	{
        string[] tokens = m_tasks.Split(new char[] {','});
        if(index < 0 || index >= tokens.Length)
        {
            return null;
        }

        string taskID = tokens[index];
        return ConfigData.Inst.GetTask(taskID.Trim());
    }

	/// <summary>
	/// Counts the comma-separated tokens, so an empty string counts as one task and a trailing
	/// comma adds an empty one.
	/// </summary>
	public int GetNumTasks()
	{
        string[] tokens = m_tasks.Split(new char[] {','});
        return tokens.Length;
    }
}
