/*
 * Draws one weather storm on the map and keeps it in step with StateWeather. Each frame a normal
 * storm reads its StateStorm by index, moves to that position or snaps onto the city or shelter
 * node it covers, points its arrow along the storm's speed and fades its cloud layers.
 * CheckIfOverNode runs every CheckInterval seconds, or right after a weather update event, and
 * keeps the storm registered in at most one node's Storms list. A mega storm has no index, skips
 * the weather event and node checks, calls Init on its own first frame and uses a fixed scale.
 * Both kinds spin their layers and tornado on unscaled time and fire thunder flashes at random
 * intervals.
 */
using UnityEngine;

public class MapStorm : MonoBehaviour
{
	//--references
	[SerializeField] private GameObject[] m_stormObject;
	[SerializeField] private GameObject m_light;
	[SerializeField] private GameObject m_shadow;
	[SerializeField] private GameObject m_snowTornado;
	[SerializeField] private GameObject m_arrow;
	[SerializeField] private Renderer m_icon;
	[SerializeField] private bool m_megaStorm;
	//--references
	
	private const float StormHeight    = 5.0f;
	/// <summary>
	/// Seconds between node checks; Init staggers the first one and OnUpdateWeather forces an early
	/// one.
	/// </summary>
	private const float CheckInterval  = 2.5f;   // seconds	
	/// <summary>
	/// Filled in Awake with one renderer per m_stormObject entry, in the same order; an entry
	/// without a MeshRenderer stays null here.
	/// </summary>
	private MeshRenderer[] m_stormLayer;
	
	/// <summary>
	/// Tracks whether the hierarchy is currently shown, so Update only calls SetActiveRecursively
	/// when an out-of-range index appears or goes away.
	/// </summary>
	private bool m_enabled = true;
	/// <summary>
	/// False until Init runs; a normal storm's Update does nothing before then.
	/// </summary>
	private bool m_initialized;
	
	//--used for messing with thunder and over-node time (time spent over a node)
	private float m_nextThunderTime   = float.MinValue;    
	/// <summary>
	/// Starting at float.MinValue makes Time.time minus this value exceed CheckInterval, so a check
	/// is due the first time it is compared.
	/// </summary>
	private float m_lastNodeCheckTime = float.MinValue;   
	//--used for messing with thunder and over-node time (time spent over a node)	
	
	private int         m_index;	
	/// <summary>
	/// Node this storm is registered with through CheckIfOverNode, or null when it is over no city
	/// or shelter.
	/// </summary>
	private MapNode     m_overNode = null;

    #region Unity

    private void Awake()
    {
		for (int i = 0; i < m_stormObject.Length; ++i)
		{
			DebugUtils.Assert(m_stormObject[i] != null, "m_stormObject"); 
		}
		DebugUtils.Assert(m_light, "m_light");    
		DebugUtils.Assert(m_shadow, "m_shadow");  
		DebugUtils.Assert(m_snowTornado, "m_snowTornado");		 
		DebugUtils.Assert(m_arrow, "m_arrow");	
		DebugUtils.Assert(m_icon, "m_icon");	
		
		if( !m_megaStorm )
		{
			// Copying the material lets this storm's icon change without touching the shared
			// asset; a mega storm keeps the shared one.
			m_icon.material = new Material(m_icon.material);
		}
		m_stormLayer = new MeshRenderer[m_stormObject.Length];
		
		for (int i = 0; i < m_stormObject.Length; ++i)
		{
			m_stormLayer[i] = m_stormObject[i].GetComponent<MeshRenderer>() as MeshRenderer;
			// Each layer gets its own material copy because Update rewrites the alpha of "_Color"
			// every frame.
			if( m_stormLayer[i] != null ) m_stormLayer[i].material = new Material(m_stormLayer[i].material);
		}		
		
    }

    private void OnEnable()
    {
        if (!m_megaStorm)
        {
            // Only normal storms follow server weather; OnDisable removes the same handler, so a
            // disabled storm gets no events.
            UIMapEvents.OnUpdateWeather += OnUpdateWeather; // receive notifications from server
        }
    }

    private void OnDisable()
    {
        if (!m_megaStorm)
        {
            UIMapEvents.OnUpdateWeather -= OnUpdateWeather;
        }
    }

    private void OnUpdateWeather()
    {
        // With float.MinValue the interval test in Update passes on the next frame, so node
        // membership is rechecked at once.
        m_lastNodeCheckTime = float.MinValue; // force recheck nodes with storms
    }

    #endregion	

	/// <summary>
	/// Binds a normal storm to StateWeather.Inst.Storms[index] and checks its node right away. Its
	/// next check is then delayed by CheckInterval plus a random offset, for example 2.5 + 1.0 =
	/// 3.5 seconds. For a mega storm the index is ignored, the whole hierarchy is shown, and the
	/// icon and arrow are hidden. Both kinds schedule the first thunder 5 to 15 seconds out.
	/// </summary>
	public void Init(int index)
	{
		if( !m_megaStorm )
		{
			m_index = index;
			CheckIfOverNode(StateWeather.Inst.Storms[m_index]);	
			
			// randomize interval so not all the storms check at the same time
			m_lastNodeCheckTime = Time.time + Random.Range(0.0f, CheckInterval);       	
		}
		else
		{
			Utilities.SetActiveRecursively(this.transform, true);
			m_icon.gameObject.SetActive(false);
			m_arrow.gameObject.SetActive(false);
		}
        m_nextThunderTime   = Time.time + Random.Range(5.0f, 15.0f); 
		
		m_enabled     = true;
		m_initialized = true;		
	}
	
    #region Unity
    protected void Update()
    {
		// A normal storm waits for an outside Init call; a mega storm initializes itself with
		// index 0.
		if( !m_initialized )
		{
			if( m_megaStorm ) Init(0);
			return;
		}
				
		if( !m_megaStorm )
		{
			// When the storm list no longer covers this index, the storm hides once and returns
			// every frame until the index is valid again, and the next in-range frame shows it.
			if( m_index <0 || m_index >= StateWeather.Inst.Storms.Count )
			{	
				if(m_enabled) Utilities.SetActiveRecursively(this.transform, false);
				
				m_enabled = false;			
				return;
			}	
			if(!m_enabled) Utilities.SetActiveRecursively(this.transform, true);		
			m_enabled = true;
		}

        if( MapNodeManager.UnlockAllNodes.Value ) 
		{
			m_enabled = false;		
		}
		
		if( !m_megaStorm && StateWeather.Inst.Storms.Count <= m_index )
			return;
		
		if( !m_megaStorm )
		{
			StateStorm stateStorm = StateWeather.Inst.Storms[m_index];
			if( stateStorm != null )
			{
				// Default position comes from the storm's own movement; it is replaced by the node
				// position while the storm is registered with a node.
				FloatPosition  stormPos = StateWeather.Inst.StormPosition(stateStorm);

	            if (Time.time - m_lastNodeCheckTime > CheckInterval)
	            {
	                stormPos = StateWeather.Inst.StormPosition(stateStorm);
	                CheckIfOverNode(stateStorm);
	                m_lastNodeCheckTime = Time.time;
	            }			
				
				
				bool isOverNode   = false;
				bool isOverCityOrShelter = false;		
				if( m_overNode != null )
				{	
					stormPos = m_overNode.ConfigNode.Pos;
					// True only when the convoy currently stands at this node, which dims the
					// clouds and hides the tornado.
					isOverNode	      = m_overNode.ID.Equals(StateConvoy.Inst.CurrentNode);
					isOverCityOrShelter       = (m_overNode.ConfigNode.NodeType == NodeType.City || m_overNode.ConfigNode.NodeType == NodeType.Shelter);
				}			
					
				// StormHeight lifts the storm above the map; the shadow and tornado are offset
				// down by the same amount further on.
				transform.position = stormPos.FloatPositionToMapWorldPosition(StormHeight);	
				
				Vector3 dirToTarget = Vector3.zero;
	            // Only the horizontal speed is used, so the arrow turns around the vertical axis
	            // toward the direction of travel.
	            dirToTarget.x       = stateStorm.Speed.x;
	            dirToTarget.z       = stateStorm.Speed.z;

	            m_arrow.transform.localRotation = 
					Quaternion.FromToRotation(Vector3.forward, dirToTarget.normalized);	
					
				m_arrow.gameObject.SetActiveIfNotActive(m_overNode == null);
				
				// A storm parked on a node is drawn half again as large.
				transform.localScale = Vector3.one * ((m_overNode != null)?1.5f:1.0f);		
				
				m_icon.transform.Rotate(0,Time.unscaledDeltaTime * 10, 0);
				m_icon.gameObject.SetActiveIfNotActive(m_overNode == null);				
				m_snowTornado.SetActiveIfNotActive(!isOverNode);							

				for (int i = 0; i < m_stormLayer.Length; ++i)
				{
					Color colorT = m_stormLayer[i].material.GetColor("_Color");
					// City or shelter wins: alpha 0 over one of those even if the convoy is there,
					// 0.6 over the convoy's node otherwise, and 1 in the open map.
					colorT.a = isOverCityOrShelter?0.0f:(isOverNode?0.6f:1.0f);
					m_stormLayer[i].material.SetColor("_Color",colorT);
				}				 
			}
		}
		else
		{
			//force mega storm tornado to flicker on its own & set custom scale
			transform.localScale = new Vector3(3.5f,1,3.5f);
		}

		//-- correct "shadow" position --
		Transform t = m_shadow.transform;
		// Local offset opposite to StormHeight, reapplied every frame after the scale change
		// above.
		Vector3 v = new Vector3(0,-StormHeight,0);			
		m_snowTornado.transform.localPosition = v;
		t.localPosition                       = v;		
		//-- correct "shadow" position --
		
		//-- animate tornado --
		m_snowTornado.transform.RotateAround(m_snowTornado.transform.position, Vector3.up, 60 * Time.unscaledDeltaTime);
		//-- animate tornado --
		

		
		for (int i = 0; i <  m_stormObject.Length; ++i)
		{
			// Each layer turns at its own rate of 5 + 4*i degrees per unscaled second: 5 for the
			// first, 9 for the second and 13 for the third.
			if( m_stormObject[i] != null ) m_stormObject[i].transform.Rotate( 0,0,Time.unscaledDeltaTime * (5+4*i));			
		}	

		//-- thunder things --
		if( Time.time > m_nextThunderTime )
		{
            // Integer Random.Range excludes the upper bound, so 0 comes up about one time in ten;
            // mega storms flash without sound.
            if (m_megaStorm == false && Random.Range(0, 10) == 0 && SingletonMonoPersistent<AudioController>.Created)
            {				
	            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Singles,AudioID.Thunder,0.2f);	
            }

            m_light.gameObject.SetActive(true);

            Animator animator = m_light.GetComponent<Animator>();
            if (animator != null)
            {
                // A normalized time past 1 means the previous flash has finished, so it restarts
                // from time 0; otherwise Play is called without a start time.
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
                {
                    animator.Play("ThunderLight", -1, 0f);
                }
                else
                {
                    animator.Play("ThunderLight");
                }
            }

            float time = Random.Range(3f, 8f);

            //when storm over node increase frequency of its thunder flickering
            if (m_overNode != null)
            {
                // Over a node, the 3 to 8 second gap shrinks to between 1 and about 2.7 seconds.
                time /= 3;
            }

            m_nextThunderTime = Time.time + time;
		}
		//-- thunder things --				
    }
    #endregion

    /// <summary>
    /// Asks MapNodeManager which city or shelter node, if any, the storm's current position falls
    /// in, then moves this storm's registration. It leaves the old node's Storms list, setting that
    /// list to null once it is empty, and joins the new node's list, creating the list on first
    /// use. When the node is unchanged neither branch runs, so the storm is never added twice.
    /// </summary>
    private void CheckIfOverNode(StateStorm stateStorm)
    {
        FloatPosition stormPos = StateWeather.Inst.StormPosition(stateStorm);
        MapNode       newHost  = SingletonMono<MapNodeManager>.Instance.IsStormOverCityOrShelter(stateStorm, stormPos);

        // leave oldHost
        if (m_overNode != null && newHost != m_overNode)
        {
            m_overNode.Storms.Remove(this);
            if (m_overNode.Storms.Count == 0) m_overNode.Storms = null;
            m_overNode = null;
        }
        // enter newHost
        if (newHost != null && newHost != m_overNode)
        {            
            if (newHost.Storms == null) { newHost.Storms = new System.Collections.Generic.List<MapStorm>(); }
            newHost.Storms.Add(this);

            m_overNode = newHost;
        }
    }


    /// <summary>
    /// Returns the seconds the storm has spent in its current node as StateWeather reports them, or
    /// -1 when the storm's state entry is null.
    /// </summary>
    public float GetStormOverNodeTime()
    {
        StateStorm stateStorm = StateWeather.Inst.Storms[m_index];

        if (stateStorm != null)
        {
            return StateWeather.Inst.SecondsInCurrentNode(stateStorm);
        }

        return -1;
    }
}
