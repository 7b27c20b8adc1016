/*
 * Holds the inspector-assigned widgets of a city sell panel as parallel arrays, one slot per row,
 * and exposes each array through a read-only property so other code can fill in icons, amounts,
 * prices and button states. Awake checks that the popup reference and the first seven slots of
 * every array are assigned, so each array needs at least seven entries. The two click handlers do
 * no work of their own: they pass the row index straight to the city battle popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICitySellHelper : MonoBehaviour
{
  /// <summary>
  /// Index i of this array and of every other array below describes the same row, so the arrays
  /// must be kept in step when rows are added or reordered.
  /// </summary>
  [SerializeField]
  private GameObject[] m_row;
  [SerializeField]
  private Image[] m_resourceIcon;
  [SerializeField]
  private Image[] m_stormImage;
  [SerializeField]
  private Text[] m_bonusText;
  [SerializeField]
  private Text[] m_amountText;
  [SerializeField]
  private Button[] m_sellButton;
  [SerializeField]
  private Button[] m_sellAllButton;
  [SerializeField]
  private Text[] m_sellText;
  [SerializeField]
  private Text[] m_sellAllText;
  [SerializeField]
  private Text[] m_sellPriceText;
  [SerializeField]
  private Text[] m_sellAllPriceText;
  [SerializeField]
  private Image[] m_sellImage;
  [SerializeField]
  private Image[] m_sellAllImage;
  [SerializeField]
  private GameObject[] m_highPrice;
  [SerializeField]
  private GameObject[] m_lowPrice;
  /// <summary>
  /// Receives the row index from both click handlers; Awake requires it to be assigned.
  /// </summary>
  [SerializeField]
  private UICityBattlePopup m_cityBattlePopup;
  private const int NUM_RESOURCES = 3;

  /// <summary>
  /// The properties return the arrays themselves, not copies, so a caller that writes into an
  /// element changes the panel's own array.
  /// </summary>
  public GameObject[] Row
  {
    get
    {
      return this.m_row;
    }
  }

  public Image[] ResourceIcon
  {
    get
    {
      return this.m_resourceIcon;
    }
  }

  public Image[] StormImage
  {
    get
    {
      return this.m_stormImage;
    }
  }

  public Text[] BonusText
  {
    get
    {
      return this.m_bonusText;
    }
  }

  public Text[] AmountText
  {
    get
    {
      return this.m_amountText;
    }
  }

  public Button[] SellButton
  {
    get
    {
      return this.m_sellButton;
    }
  }

  public Button[] SellAllButton
  {
    get
    {
      return this.m_sellAllButton;
    }
  }

  public Text[] SellText
  {
    get
    {
      return this.m_sellText;
    }
  }

  public Text[] SellAllText
  {
    get
    {
      return this.m_sellAllText;
    }
  }

  public Text[] SellPriceText
  {
    get
    {
      return this.m_sellPriceText;
    }
  }

  public Text[] SellAllPriceText
  {
    get
    {
      return this.m_sellAllPriceText;
    }
  }

  public Image[] SellImage
  {
    get
    {
      return this.m_sellImage;
    }
  }

  public Image[] SellAllImage
  {
    get
    {
      return this.m_sellAllImage;
    }
  }

  public GameObject[] HighPrice
  {
    get
    {
      return this.m_highPrice;
    }
  }

  public GameObject[] LowPrice
  {
    get
    {
      return this.m_lowPrice;
    }
  }

  private void Awake()
  {
    DebugUtils.Assert((Object) this.m_cityBattlePopup != (Object) null, "m_cityBattlePopup");
    // The bound of seven fixes how many rows are checked: a slot past the seventh is never
    // checked, and an array shorter than seven makes this loop fail with an index error.
    for (int index = 0; index < 7; ++index)
    {
      DebugUtils.Assert((Object) this.m_row[index] != (Object) null, "m_row");
      DebugUtils.Assert((Object) this.m_stormImage[index] != (Object) null, "m_stormImage");
      DebugUtils.Assert((Object) this.m_bonusText[index] != (Object) null, "m_bonusText");
      DebugUtils.Assert((Object) this.m_resourceIcon[index] != (Object) null, "m_resourceIcon");
      DebugUtils.Assert((Object) this.m_amountText[index] != (Object) null, "m_amountText");
      DebugUtils.Assert((Object) this.m_sellButton[index] != (Object) null, "m_sellButton");
      DebugUtils.Assert((Object) this.m_sellAllButton[index] != (Object) null, "m_sellAllButton");
      DebugUtils.Assert((Object) this.m_sellText[index] != (Object) null, "m_sellText");
      DebugUtils.Assert((Object) this.m_sellAllText[index] != (Object) null, "m_sellAllText");
      DebugUtils.Assert((Object) this.m_sellPriceText[index] != (Object) null, "m_sellPriceText");
      DebugUtils.Assert((Object) this.m_sellAllPriceText[index] != (Object) null, "m_sellAllPriceText");
      DebugUtils.Assert((Object) this.m_sellImage[index] != (Object) null, "m_sellImage");
      DebugUtils.Assert((Object) this.m_sellAllImage[index] != (Object) null, "m_sellAllImage");
      DebugUtils.Assert((Object) this.m_highPrice[index] != (Object) null, "m_highPrice");
      DebugUtils.Assert((Object) this.m_lowPrice[index] != (Object) null, "m_lowPrice");
    }
  }

  /// <summary>
  /// The row argument is passed on unchanged, so the value bound to each row's button must match
  /// that row's slot in the arrays above.
  /// </summary>
  public void SellClicked(int row)
  {
    this.m_cityBattlePopup.SellClicked(row);
  }

  /// <summary>
  /// Same forwarding as SellClicked, for a row's sell-all button.
  /// </summary>
  public void SellAllClicked(int row)
  {
    this.m_cityBattlePopup.SellAllClicked(row);
  }
}
