/*
 * End-of-battle popup that plays a staged reveal. ShowCombatResult sets the result text, starts
 * the laurel pulse and schedules the first star and the exit-button pulse. Stars then appear one
 * at a time through a NextStar, CompleteStar, NextStar chain driven by Invoke. On the first Update
 * after that, a won battle gathers rewards from the map's StatePOI, and AddRewards spawns their UI
 * 1.5 seconds later. GetBattleRewards is static, so the list can be built without a popup
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CombatResultPopup: MonoBehaviour
{
	public struct RewardItem
	{
		public string ID;
		public int amount;

		public RewardItem(string ID, int amount)
		{
			this.ID = ID;
			this.amount = amount;
		}
	}

	[SerializeField]
	private Text m_resultText;
	[SerializeField]
	private Image[] m_laurels;
	[SerializeField]
	private RectTransform m_laurelsRT;
	[SerializeField]
	private Image[] m_stars;
	[SerializeField]
	private GameObject m_rewardsContainer;
	[SerializeField]
	private RectTransform m_exitButton;
	[SerializeField]
	private RectTransform m_popupRT;
	private bool m_rewards;
	private Vector3 m_ebOriginalScale;
	private Vector3 m_puOriginalScale;
	/// <summary>
	/// Stars still to reveal; NextStar decrements it and the chain stops at zero.
	/// </summary>
	private int m_starsLeft;
	private bool m_initialized;
	private bool m_lost;
	private List<RewardItem> m_rewardItems;

	public CombatResultPopup()
	{
	}

	/*
	============================================================================
	MonoBehaviour Methods
	============================================================================
	*/
	protected void Awake()
	{
		DebugUtils.Assert(m_resultText != null, "result text not linked");

		m_rewards = false;

		foreach(var star in m_stars)
		{
			Utilities.SetUIAlpha(star, 0.0f);
		}
	}

	public void ShowCombatResult(int stars)
	{
		if (SingletonMono<CombatMain>.Instance.BlurControl != null)
		{
			SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(true);
		}

		// Star counts outside 0 to 3 leave the result text as it was.
		switch (stars)
		{
		case 0:
			m_resultText.text = LS.Get("tr.cui.result_lose");
			break;
		case 1:
			m_resultText.text = LS.Get("tr.cui.result_1star");
			break;
		case 2:
			m_resultText.text = LS.Get("tr.cui.result_2star");
			break;
		case 3:
			m_resultText.text = LS.Get("tr.cui.result_3star");
			break;
		}

		m_lost = stars == 0;

		for (int i = 0; i < m_stars.Length; ++i)
		{
			// Stars are taken from the end of the array: with 3 stars and stars = 2, indices 2 and
			// 1 are activated and index 0 is hidden. They stay transparent until NextStar reveals
			// them.
			m_stars[m_stars.Length - 1 - i].gameObject.SetActive(i < stars);
		}

		m_starsLeft = stars;
		Invoke("NextStar", 0.5f);

		// Endless ping-pong between the current laurel scale and 5% larger, 1.5 seconds each way.
		LeanTween.scale(m_laurelsRT, m_laurelsRT.transform.localScale * 1.05f, 1.5f).
			setEase(LeanTweenType.easeInOutSine).setRepeat(-1).setLoopPingPong();

		m_ebOriginalScale = m_exitButton.transform.localScale;
		Invoke("ExitButtonTween", 2.0f);

		m_puOriginalScale = m_popupRT.transform.localScale;

        m_initialized = true;
	}

	private void NextStar()
	{
		if (m_starsLeft > 0)
		{
			// Reveals from the lowest active index upward: with 3 stars and m_starsLeft = 2, i = 3
			// - 1 - 1 = 1, then the next call gives i = 2.
			int i = m_stars.Length - 1 - (m_starsLeft - 1);
			m_stars[i].gameObject.SetActive(true);
			RectTransform starRT = m_stars[i].rectTransform;
			Vector3 toScale = starRT.transform.localScale;
			// The star starts at four times its size and shrinks back to its original scale over
			// 0.15 seconds while fading in.
			starRT.transform.localScale = starRT.transform.localScale * 4;

			LeanTween.scale(starRT, toScale, 0.15f).
				setEase(LeanTweenType.easeInOutSine).setOnComplete(CompleteStar);

			Utilities.SetUIAlpha(m_stars[i], 0.0f);
			LeanTween.alpha(starRT, 1.0f, 0.15f);

			m_starsLeft--;
		}
	}

	private void CompleteStar()
	{
		// Each landed star gives the popup a short 3% squeeze and plays the star sound before the
		// next star is scheduled.
		LeanTween.scale(m_popupRT, m_puOriginalScale * 0.97f, 0.07f).
			setEase(LeanTweenType.easeInOutSine).setLoopPingPong(1);

		SingletonMonoPersistent<AudioController>.Instance.PlayClip(
			AudioGroupID.UI, AudioID.ResultStar, 0.70f);

		Invoke("NextStar", 0.15f);
	}

	public void ExitButtonTween()
	{
		// Together with DoExitButtonTween this loops for as long as the popup lives: wait 2
		// seconds, pulse the exit button 5% larger and back, then on completion call this again.
		Invoke("DoExitButtonTween", 2.0f);
	}

	private void DoExitButtonTween()
	{
		LeanTween.scale(m_exitButton, m_ebOriginalScale * 1.05f, 0.5f).
			setEase(LeanTweenType.easeInOutSine).setOnComplete(ExitButtonTween).setLoopPingPong(1);
	}

	public void Update()
	{
	    // The body runs once after ShowCombatResult; setting m_rewards at the end blocks every
	    // later frame.
	    if (m_initialized == false || m_rewards == true)
	    {
	        return;
	    }

		if (m_lost == false)
		{
			var statePOI = SingletonMono<CombatBuilder>.Instance.MapSetup.m_statePOI;
			if (statePOI != null)
			{
                m_rewardItems = GetBattleRewards(statePOI);
                if (statePOI.Fame > 0)
                {
                    // Fame is appended last, after the loot box, XP and coin entries from
                    // GetBattleRewards.
                    m_rewardItems.Add(new RewardItem("fame", statePOI.Fame));
                }

                Invoke("AddRewards", 1.5f);
			}
		}

		m_rewards = true;
	}

    private void AddRewards()
    {
        float delay = 0.0f;
        foreach (var item in m_rewardItems)
        {
            if (item.amount > 0)
            {
                CombatRewardItem crw = Utilities.InstantiateUIAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatRewardItem, m_rewardsContainer.transform, true).GetComponent<CombatRewardItem>();
                if (crw != null)
                {
                    ConfigItem configItem = ConfigData.Inst.GetItem(item.ID);

                    crw.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
                    crw.Text.text = "x" + item.amount.ToString();

                    Utilities.SetUIAlpha(crw.Image, 0.0f);
                    Utilities.SetUIAlpha(crw.Text, 0.0f);

                    LeanTween.scale(crw.Image.rectTransform, crw.Image.transform.localScale * 1.2f, 0.20f).
                        setEase(LeanTweenType.easeInOutSine).setLoopPingPong(1).setDelay(delay);
                    LeanTween.alpha(crw.Image.rectTransform, 1.0f, 0.20f).setDelay(delay);
                    LeanTween.textAlpha(crw.Text.rectTransform, 1.0f, 0.20f).setDelay(delay);

                    // Staggers the reveal by 0.05 seconds per shown item, so the third item starts
                    // at 0.10 seconds.
                    delay += 0.05f;
                }
            }
        }
    }

	public void ExitClicked()
	{
		SingletonMono<CombatUIController>.Instance.ClickSound();
		SingletonMono<CombatMain>.Instance.ExitLevel();
	}

    /// <summary>
    /// The list holds loot box items 1 to 3, then XP, then coins. Any entry with a non-positive
    /// amount is skipped, and a missing loot box contributes nothing.
    /// </summary>
    public static List<RewardItem> GetBattleRewards(StatePOI statePOI)
    {
        var list = new List<RewardItem>();

        var lb = ConfigData.Inst.GetLootBox(statePOI.LootBoxId);
        if (lb != null)
        {
            if (lb.ItemAmount_1 > 0)
            {
                list.Add(new RewardItem(lb.ItemID_1, lb.ItemAmount_1));
            }
            if (lb.ItemAmount_2 > 0)
            {
                list.Add(new RewardItem(lb.ItemID_2, lb.ItemAmount_2));
            }
            if (lb.ItemAmount_3 > 0)
            {
                list.Add(new RewardItem(lb.ItemID_3, lb.ItemAmount_3));
            }
        }

        if (statePOI.XP > 0)
        {
            list.Add(new RewardItem(UIPaths.ItemXP, statePOI.XP));
        }

        if (statePOI.Coins > 0)
        {
            list.Add(new RewardItem(UIPaths.ItemCoins, statePOI.Coins));
        }

        return list;
    }
}
