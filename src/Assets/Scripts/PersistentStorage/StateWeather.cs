using System;
using System.Collections.Generic;

[Serializable]
public class StateStorm
{
	private FloatPosition m_position;	// where it was at positionAtTS
	private int m_positionAtTS;
	private FloatPosition m_speed;		// map units a second
	private float m_radius;
	private int m_enteredNodeAtTS;

	public float Radius { get { return m_radius; } }
	public FloatPosition Position { get { return m_position; } }
	public int PositionAtTS { get { return m_positionAtTS; } }
	public FloatPosition Speed { get { return m_speed; } }
	public int EnteredNodeAtTS { get { return m_enteredNodeAtTS; } }
}

// the storms on the map, from the server's getWeather
[Serializable]
public class StateWeather
{
	private List<StateStorm> m_storms = new List<StateStorm>();

	public static StateWeather Inst { get { return StateManager.Instance.Weather; } }
	public List<StateStorm> Storms { get { return m_storms; } }

	public FloatPosition StormPosition(StateStorm storm)
	{
		return storm.Position + storm.Speed * (StateManager.Instance.GetServerTS() - storm.PositionAtTS);
	}

	public float SecondsInCurrentNode(StateStorm storm)
	{
		return StateManager.Instance.GetServerTS() - storm.EnteredNodeAtTS;
	}
}
