/*
 * Shows the wallet's coin and premium balances in two text fields and refreshes them whenever the
 * map raises an inventory or UI update event while the panel is enabled. OnEnable subscribes and
 * blanks both fields, and Start then fills them once, because it runs after the first OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICoinsPanel : SingletonMono<UICoinsPanel>
{
  [SerializeField]
  private Text m_coinsText;
  [SerializeField]
  private Text m_premiumText;

  protected void Awake()
  {
    base.Awake();
    DebugUtils.Assert((Object) this.m_coinsText != (Object) null, "m_coinsText");
    DebugUtils.Assert((Object) this.m_premiumText != (Object) null, "m_premiumText");
  }

  protected void Start()
  {
    this.OnUpdateInventory();
  }

  protected void OnEnable()
  {
    UIMapEvents.OnUpdateInventory += new UIMapEvents.UpdateInventoryDelegate(this.OnUpdateInventory);
    UIMapEvents.OnUpdateUI += new UIMapEvents.UpdateUIDelegate(this.OnUpdateUI);
    this.m_coinsText.text = string.Empty;
    this.m_premiumText.text = string.Empty;
  }

  public void OnDisable()
  {
    UIMapEvents.OnUpdateInventory -= new UIMapEvents.UpdateInventoryDelegate(this.OnUpdateInventory);
    UIMapEvents.OnUpdateUI -= new UIMapEvents.UpdateUIDelegate(this.OnUpdateUI);
  }

  public void OnUpdateUI()
  {
    this.OnUpdateInventory();
  }

  public void OnUpdateInventory()
  {
    this.m_coinsText.text = StateWallet.Inst.Coins.ToString();
    // A negative premium balance displays as 0; for example, -5 shows "0".
    this.m_premiumText.text = Mathf.Max(0, StateWallet.Inst.Premium).ToString();
  }
}
