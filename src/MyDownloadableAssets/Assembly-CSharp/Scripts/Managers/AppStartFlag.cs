using UnityEngine;

/** \brief Controls the colth simulation on the npc flag and the snow storm in AppStart.
 *
 * This Behaviour controls the flag colth simulation and the snow storm partivle effects.
 */

public class AppStartFlag : SingletonMono<AppStartFlag> {

	// Serialized

	/// The skinned renderer that holds the material that we can color with an alpha.
	[SerializeField]
	private SkinnedMeshRenderer	m_clothPlaneRenderer;

	/// The body plane that is hidden during cloth sim, and blends in at the end to disguise the transition.
	[SerializeField]
	private Renderer	m_staticPlaneRenderer;

	/// The snow storm perticle system that we stop when we blend in.
	[SerializeField]
	private ParticleSystem	m_snowStormPS;
	
	// State

	/// This is used to change the alpha animation, switching from the cloth to the body flag renderers.
	private bool		m_stopping;

	/// Keeps the current alpha between Update() calls. 1 = colth visible, 0 = blend in the body flag.
	private float		m_alpha = 1f;

	// awake -------------------------------------------
	
	private void Awake() {
		
		base.Awake();
		
		// check
		DebugUtils.Assert( m_clothPlaneRenderer != null, "m_clothPlaneRenderer" );
		DebugUtils.Assert( m_staticPlaneRenderer != null, "m_staticPlaneRenderer" );
		DebugUtils.Assert( m_snowStormPS != null, "m_snowStormPS" );
		
		// instanciate material in body flag
		m_staticPlaneRenderer.material = new Material( m_staticPlaneRenderer.material );

		// begin hidden
		m_staticPlaneRenderer.enabled = false;
		// The body flag starts disabled and fully transparent on its own material copy, so the
		// fade changes only this renderer.
		m_staticPlaneRenderer.material.SetColor( "_Color", Color.clear );
	}

	// stop -------------------------------------------
	
    ///\brief Starts the fade out and blend in transition.
    ///
    /// Fades out the cloth renderer in Update using a shader parameter and enables
    /// the body renderer. Also fades out the snow storm.
	public void StopAnimation() {
		
		// we set the flag to make 
		m_stopping = true;
		// The body flag shows from here. Update makes it opaque on the next frame while the cloth
		// fades.
		m_staticPlaneRenderer.enabled = true;
	}
	
	// update -------------------------------------------
	
	///\brief Sets the shader parameter alpha value each update.
	///
	///If we are stopping the animaiton, we count down to disable the cloth renderer and let the body
    ///shader blend in. Also sets the snow storm alpah to that value.
	public void Update() {
		
		// stopping?
		if ( m_stopping ) {

			// reduce alpha
			m_alpha -= Time.deltaTime;
			
			// done?
			if ( m_alpha < 0.01f ) {
				// Alpha drops by one per second, so the fade lasts about a second. The final 0 is
				// still written below, and after that Update stops touching the materials.
				m_alpha = 0;
				m_stopping = false;
			}
			
			// shader alpha applies to cloth and snow
			m_clothPlaneRenderer.material.SetColor(	"_Color", new Color( 0, 0, 0, m_alpha ) );
			m_staticPlaneRenderer.material.SetColor( "_Color", new Color( 0, 0, 0, 1f ) );
			Renderer r = m_snowStormPS.GetComponent<Renderer>();
			if ( r != null ) {
				// The snow tint alpha is half the cloth alpha, fading from 0.5 to 0.
				r.material.SetColor( "_TintColor", new Color( 1f, 1f, 1f, m_alpha / 2 ) );
			}
		}
	}

	/// <summary>
	/// Jumps straight to the end state of the fade without animating. The storm's particles are
	/// also cleared.
	/// </summary>
	public void SetStaticMode() {
		m_clothPlaneRenderer.enabled = false;
		m_staticPlaneRenderer.enabled = true;
		m_staticPlaneRenderer.material.SetColor( "_Color", new Color( 0, 0, 0, 1f ) );
		m_snowStormPS.Stop();
		m_snowStormPS.Clear();
	}
}
