using System;



///===================================================
/// <summary>
/// Driver configuration.
/// </summary>
[Serializable]
public class ConfigDriver : ConfigIfc
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public ConfigDriver()
	{
	}

	/// <summary>
	/// Gets the iD.
	/// </summary>
	/// <value>The iD.</value>
    public string ID { get { return m_iD; } }

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name { get { return m_name; } }

	/// <summary>
	/// Gets the stat.
	/// </summary>
	/// <value>The stat.</value>
    public StatType Stat { get { return m_stat; } }

	/// <summary>
	/// Gets the value.
	/// </summary>
	/// <value>The value.</value>
    public string Value { get { return m_value; } }

	/// <summary>
	/// Gets the value text.
	/// </summary>
	/// <value>The value text.</value>
    public string ValueText { get { return m_valueText; } }



    #region values

    // unique (DB) identifier
    private string m_iD;

    // object name
    private string m_name;


    /// <summary>
    /// Invalid until data sets it. m_value below is kept as a string and converted by whoever reads
    /// it.
    /// </summary>
    private StatType m_stat = StatType.Invalid;

    // The value of the ability ugrade.
    private string m_value;

    // upgrade value (text version).
	private string m_valueText;


    #endregion
}
