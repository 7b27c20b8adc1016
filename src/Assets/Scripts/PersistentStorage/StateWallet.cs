/*
 * Persists the coin and premium balances, reached through Inst from StateManager's state data;
 * both start at -1.
 */
using UnityEngine;

[System.Serializable]
public class StateWallet
{
	// variables
	private int m_coins = -1;
	private int m_premium = -1;
	
	// properties
	public static StateWallet Inst { get { return StateManager.Instance.StateData.Wallet; } }
	public int Coins	{ get { return m_coins; } set { m_coins = value; } }
	public int Premium	{ get { return m_premium; } set { m_premium = value; } }
}
