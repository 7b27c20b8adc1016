/*
 * Draws convoy fuel as two fractions of the maximum on this bar's own material: the current fuel,
 * and the fuel left after the planned route. It also counts down to the next fuel drop. When the
 * countdown ends, it adds one drop to the local fuel once and notifies the inventory.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// User interface fuel bar.
/// </summary>
public class UIFuelBar : MonoBehaviour
{
    [SerializeField]
    Image m_bar;
    [SerializeField]
    Text m_timeText;

    float m_maxWidth;

    bool m_fakeDrop;

    protected void Awake()
    {
        DebugUtils.Assert(m_bar != null, "m_bar");
        DebugUtils.Assert(m_timeText != null, "m_timeText");

        // Copies the material so the ranges set every frame change only this bar, not other images
        // sharing the asset.
        m_bar.material = new Material(m_bar.material);
    }

    protected void Start()
    {
    }

    protected void OnEnable()
    {
        m_timeText.text = string.Empty;
    }

    protected new void Update()
    {
        int fuel = StateManager.Instance.StateData.Convoy.Fuel;
        float baseLevel = Mathf.Clamp01((float) fuel / (float)ConfigConsts.Inst.MaxFuel);
        // For example, fuel 30, route cost 40 and max 100 give 0, while the base level is 0.3.
        // While the convoy moves, both levels are equal, so no pending cost shows.
        float newLevel = Mathf.Clamp01((float) (fuel - SingletonMono<MapConvoy>.Instance.RouteCost) / (float)ConfigConsts.Inst.MaxFuel);

        if (SingletonMono<MapConvoy>.Instance.IsMoving)
        {
            newLevel = baseLevel;
        }

        m_bar.material.SetFloat("_RangeBase", baseLevel);
        m_bar.material.SetFloat("_RangeNew", newLevel);
     
        // timer
        int secsRemaining = StateConvoy.Inst.NextFuelDropAtTS - StateManager.Instance.GetServerTS();
        if (secsRemaining <= 0)
        { 
            secsRemaining = 0;
            // The flag limits the top-up to once per expiry instead of once per frame. It resets
            // only after the countdown becomes positive again.
            if (m_fakeDrop == false)
            {
                StateConvoy.Inst.Fuel = Mathf.Min(StateConvoy.Inst.Fuel + ConfigConsts.Inst.FuelPerDrop, ConfigConsts.Inst.MaxFuel);
                UIMapEvents.NotifyUpdateInventory();

                m_fakeDrop = true; 
            }
        }
        else
        {
            m_fakeDrop = false;
        }

        // The timer is hidden when fuel is full or no time remains.
        if ((secsRemaining > 0) && (StateConvoy.Inst.Fuel < ConfigConsts.Inst.MaxFuel))
        {
            m_timeText.text = Utilities.TimeToString(secsRemaining);
        }
        else
        {
            m_timeText.text = string.Empty;
        }
    }
}
