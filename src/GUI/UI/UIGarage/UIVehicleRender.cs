/*
 * Renders a configured vehicle, a turret, or a vehicle carrying a turret into a texture from a
 * hidden scene that holds a camera, a locator, a floor and two sets of lights. Both RenderVehicle
 * overloads switch that scene and camera on, load or reuse a model under the locator and aim the
 * camera with FocusCameraOnGameObject. They then light the scene by render mode, override the
 * global ambient and fog settings only for the Render call, and switch everything off again. The
 * texture overload builds on the RenderTexture overload and hands the model to DestroyModel
 * afterwards. UpdateVehicleRotation is a standalone helper that callers use to spin a displayed
 * model over time.
 */
using UnityEngine;

/// <summary>
/// UI renderer for drawing 3d vehicles to a RenderTexture (3D effects).
/// </summary>
public class UIVehicleRender : SingletonMono<UIVehicleRender>
{
	#region Public types
	/// <summary>
	/// Selects camera placement and lighting; any value other than Normal also forces the model's
	/// rotation to zero.
	/// </summary>
	public enum RenderMode
	{
		Normal      = 0,
		Left,
		Right,
		UI,
		Button,
		CombatButton,
	}
	#endregion

	#region Serialized variables
	/// Full screen camera used for rendering.
	[SerializeField]
	private Camera				m_camera				= null;
	/// Parent object for scene containing camera, vehicle, other objects etc to be rendered in this scene.
	[SerializeField]
	private GameObject			m_scene					= null;
	/// Transform object marking the position and angle vehicles will be rendered at.
	[SerializeField]
	private GameObject			m_locator				= null;
	/// Shader used for blurring the rendertexture.
	[SerializeField]
	private Shader				m_blurShader			= null;
	/// Floor to be shown/hidden when rendering vehicle.
	[SerializeField]
	private GameObject			m_floor					= null;
	/// Array of left directional lights
	[SerializeField]
	private Light[]				m_leftLights			= null;
	/// Array of vright directional lights
	[SerializeField]
	private Light[]				m_rightLights			= null;
	#endregion

	#region Member variables
	/// Material used for blurring the rendertexture.
	private Material			m_blurMaterial			= null;
	/// Frame on which the lights were last restricted to the alt rendering layer.
	private static int			sm_lastFixLightsFrame	= -1;
	#endregion

	#region MonoBehaviour
	/// MonoBehaviour.Awake
	private new void Awake()
	{
		// The scene and camera stay inactive between renders and are only switched on inside
		// RenderVehicle.
		base.Awake();
		DebugUtils.Assert(m_camera != null, "m_camera");
		DebugUtils.Assert(m_scene != null, "m_scene");
		DebugUtils.Assert(m_locator != null, "m_locator");
		DebugUtils.Assert(m_blurShader != null, "m_blurShader");
		DebugUtils.Assert(m_leftLights.Length > 0, "m_leftLights");
		DebugUtils.Assert(m_rightLights.Length > 0, "m_rightLights");
		m_scene.SetActive(false);
		// The material is built once from the blur shader and reused by every anti-aliased blit.
		m_blurMaterial = new Material(m_blurShader);

		m_camera.gameObject.SetActive(false);
	}
	
	#endregion

	#region Public
	/// <summary>
	/// Fills a Texture2D with a one-off render and returns true only when a model was produced,
	/// which is then destroyed. When antiAliasing is set, the inner call renders without its own
	/// blur into a texture twice the size (256 becomes 512). This method then downsamples it into a
	/// temporary texture of the final size and copies that into tex.
	/// </summary>
	public bool RenderVehicle(string vehicleID, ConfigWeapon configWeapon, Texture2D tex, float rotation, bool floor, bool antiAliasing = true)
	{
		int texSize = tex.width;
		int camSize = antiAliasing ? (texSize * 2) : texSize;
		RenderTexture renderRT = null;

		if (tex == null)
		{
			return false;
		}

		renderRT = RenderTexture.GetTemporary(camSize, camSize, 24, RenderTextureFormat.Default);
		if (renderRT == null)
		{
			return false;
		}

		// Anti-aliasing is off here because this method does its own downsampling below, and the
		// inner call writes straight into renderRT.
		GameObject vehicleGO = RenderVehicle(null, vehicleID, configWeapon, renderRT, rotation, floor, RenderMode.Normal, 1.0f, false);

		if (antiAliasing)
		{
			const float kBlurFactor = 0.5f;

			RenderTexture blurredRT = RenderTexture.GetTemporary(texSize, texSize, 0);
			if (blurredRT != null)
			{
				// The four taps sit half a unit diagonally around each destination pixel, so a 2x
				// source is averaged down to 1x.
				Graphics.BlitMultiTap(renderRT, blurredRT, m_blurMaterial,
				                      new Vector2(-kBlurFactor, -kBlurFactor),
				                      new Vector2(-kBlurFactor,  kBlurFactor),
				                      new Vector2( kBlurFactor,  kBlurFactor),
				                      new Vector2( kBlurFactor, -kBlurFactor));

				// ReadPixels reads from whichever RenderTexture is active, so the blurred target
				// is made active for the copy and cleared afterwards.
				RenderTexture.active = blurredRT;
				tex.ReadPixels(new Rect(0, 0, texSize, texSize), 0, 0);
				tex.Apply();
				RenderTexture.active = null;

				RenderTexture.ReleaseTemporary(blurredRT);
			}
		}
		else
		{
			RenderTexture.active = renderRT;
			tex.ReadPixels(new Rect(0, 0, texSize, texSize), 0, 0);
			tex.Apply();
			RenderTexture.active = null;
		}

		RenderTexture.ReleaseTemporary(renderRT);

		if (vehicleGO != null)
		{
			// The inner call leaves the model in the scene for reuse, so a one-off render must
			// destroy it here, together with its material instances.
			DestroyModel(vehicleGO);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Renders into dstRT and returns the deactivated model so the caller can pass it back in as
	/// vehicleGO to reuse it. Loading and layer setup are skipped in that case, and the caller
	/// becomes responsible for DestroyModel. A null return means the config lookup or an asset load
	/// failed. With neither vehicleID nor configWeapon, whatever already sits under the locator is
	/// rendered.
	/// </summary>
	public GameObject RenderVehicle(GameObject vehicleGO, string vehicleID, ConfigWeapon configWeapon, RenderTexture dstRT, float rotation, bool floor, RenderMode renderMode, float scale = 1.0f, bool antiAliasing = true)
	{
		int texSize = dstRT.width;
		int camSize = antiAliasing ? (texSize * 2) : texSize;
		RenderTexture renderRT = null;
		Renderer[] rs = null;
		bool error = false;

		if (dstRT == null)
		{
			return null;
		}

		if (renderMode != RenderMode.Normal)
		{
			rotation = 0;
		}

		// The floor, camera and scene are switched on only for this render and switched off again
		// at the end.
		m_floor.SetActive(floor);
		m_camera.gameObject.SetActive(true);
		m_scene.SetActive(true);

		if (antiAliasing)
		{
			renderRT = RenderTexture.GetTemporary(camSize, camSize, 24, RenderTextureFormat.Default);
		}
		else
		{
			// Without anti-aliasing the camera draws directly into the caller's texture and no
			// temporary texture is taken.
			renderRT = dstRT;
		}

		if (vehicleID != null || configWeapon != null)
		{
			if (vehicleGO == null)
			{
				if (vehicleID != null)
				{
					ConfigVehicle cv = ConfigData.Inst.GetVehicle(vehicleID);
					if (cv == null)
					{
						// The scene and floor are left active on this early return; only the
						// camera is switched off.
						m_camera.gameObject.SetActive(false);
						return null;
					}

					// Vehicles and structures come from different bundled model folders; the mesh
					// is spawned at the locator and kept at that world position when parented.
					string path = (cv.UnitType == UnitType.Vehicle) ? UIPaths.BUNDLED_VEHICLE_MODELS : UIPaths.BUNDLED_STRUCTURE_MODELS;
					vehicleGO = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + path + cv.MeshName + ".fbx", m_locator.transform.position, Quaternion.identity, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Silent);
					if (vehicleGO != null)
					{
						vehicleGO.transform.SetParent(m_locator.transform, true);
					}
					else
					{
						error = true;
					}
				}

				if (configWeapon != null)
				{
					Transform turretRoot;
					// On a vehicle the turret mounts at a named turret location, or else at the
					// first child whose name starts with the turret root prefix; a turret on its
					// own mounts at the locator.
					if (vehicleID != null && vehicleGO != null)
					{
						turretRoot = vehicleGO.transform.FindNamedChildObject(UIPaths.ObjectLocationTurret);
						if (turretRoot == null)
						{
							turretRoot = vehicleGO.transform.FindChildObjectNameStartsWith(UIPaths.ObjectRootTurret, false, true);
						}
					}
					else
					{
						turretRoot = m_locator.transform;
					}

					GameObject turretGO = null;
					if (turretRoot != null)
					{
						// After a failed vehicle load the turret prefab is only fetched, not
						// instantiated, and nothing is attached.
						if (error)
						{
							SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + configWeapon.TurretName + ".prefab", SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal);
						}
						else
						{
							turretGO = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + configWeapon.TurretName + ".prefab", Vector3.zero, Quaternion.identity, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Silent);
							if (turretGO == null)
							{
								error = true;
							}
							else
							{
								turretGO.transform.position = turretRoot.position;
								turretGO.transform.parent = turretRoot;
							}
						}
					}

					// Any failure throws away a partly built model so that no half-assembled
					// vehicle is returned.
					if (error && vehicleGO != null)
					{
						Object.Destroy(vehicleGO);
						vehicleGO = null;
					}

					if (vehicleID == null)
					{
						// With no vehicle, the turret itself becomes the model that is rendered,
						// rotated and returned.
						vehicleGO = turretGO;
					}
				}

				if (vehicleGO != null)
				{
					rs = vehicleGO.GetComponentsInChildren<Renderer>();
					foreach (Renderer r in rs)
					{
						if (r.material.mainTexture != null)
						{
							// Reading r.material gives each renderer its own material instance;
							// DestroyModel later destroys these instances.
							r.material.mainTexture.anisoLevel = 16;
						}
					}
				}
				// The whole scene, including the new model, is moved to the alt render layer,
				// which FixLights keeps the other lights off.
				m_scene.transform.SetLayerRecursively(UIPaths.LayerAltRender);
			}

			if (vehicleGO != null)
			{
				vehicleGO.SetActive(true);

				// Camera transform
				// First set the rotation of the model (i.e. revert when re-using)
				vehicleGO.transform.localRotation = Quaternion.identity;
				// The camera is framed while the model has no rotation, so its distance does not
				// change as the model turns.
				FocusCameraOnGameObject(m_camera, m_locator, renderMode, scale, vehicleID == null);
				// Now set rotation of vehicle
				vehicleGO.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, rotation, 0.0f));
			}
		}
		else
		{
			m_scene.transform.SetLayerRecursively(UIPaths.LayerAltRender);
			FocusCameraOnGameObject(m_camera, m_locator, renderMode, scale);
		}

		// Light setup
		for (int i = 0; i < m_leftLights.Length; ++i)
		{
			// Left lights are on only in Right mode, and right lights are on in every other mode,
			// so exactly one set lights the model.
			m_leftLights[i].enabled = (renderMode == RenderMode.Right) ? true : false;
		}
		for (int i = 0; i < m_rightLights.Length; ++i)
		{
			m_rightLights[i].enabled = (renderMode != RenderMode.Right) ? true : false;
		}

		// The global ambient and fog settings are saved, overridden for this render only, and
		// restored right after Render.
		Color ambientLight = RenderSettings.ambientLight;
		float ambientIntensity = RenderSettings.ambientIntensity;
		bool fog = RenderSettings.fog;

		RenderSettings.ambientLight = Color.black;
		RenderSettings.ambientIntensity = 0.58f;
		RenderSettings.fog = false;
		// The light scan is shared by all instances through the static frame counter, so it runs
		// at most once per frame however many renders happen.
		if (Time.frameCount != sm_lastFixLightsFrame)
		{
			FixLights();
			sm_lastFixLightsFrame = Time.frameCount;
		}

		if (renderRT != null)
		{
			m_camera.targetTexture = renderRT;
			m_camera.Render();
			m_camera.targetTexture = null;
		}

		RenderSettings.ambientLight = ambientLight;
		RenderSettings.ambientIntensity = ambientIntensity;
		RenderSettings.fog = fog;

		if (antiAliasing)
		{
			const float kBlurFactor = 0.5f;

			// The destination's old contents are discarded because the blit overwrites every
			// pixel.
			dstRT.DiscardContents();
			if (renderRT != null)
			{
				Graphics.BlitMultiTap(renderRT, dstRT, m_blurMaterial,
				                      new Vector2(-kBlurFactor, -kBlurFactor),
				                      new Vector2(-kBlurFactor,  kBlurFactor),
				                      new Vector2( kBlurFactor,  kBlurFactor),
				                      new Vector2( kBlurFactor, -kBlurFactor));

				RenderTexture.ReleaseTemporary(renderRT);
			}
		}

		if (vehicleGO != null)
		{
			vehicleGO.SetActive(false);
		}

		m_scene.SetActive(false);
		m_camera.gameObject.SetActive(false);

		// On error the model is not returned, but a loaded vehicle has already been destroyed
		// above.
		return (!error) ? vehicleGO : null;
	}

	/// <summary>
	/// Destroys each renderer's material before the object, because material instances created
	/// through r.material are not freed together with the GameObject.
	/// </summary>
	public void DestroyModel(GameObject vehicleGO)
	{
		if (vehicleGO != null)
		{
			Renderer[] renderers = vehicleGO.GetComponentsInChildren<Renderer>();
			if (renderers != null)
			{
				foreach (Renderer r in renderers)
				{
					Object.Destroy(r.material);
				}
			}
			Object.Destroy(vehicleGO);
		}
	}
	#endregion

	#region Private
	/// Zoom vehicle camera to fit game object in view
	private void FocusCameraOnGameObject(Camera c, GameObject go, RenderMode renderMode, float scale, bool weaponOnly = false)
	{
		// Bounds cover the locator and everything under it. Half the bounds diagonal is a
		// bounding-sphere radius, and radius / sin(FOV/2) is the distance at which that sphere
		// fits the view. For example, with a 60° FOV and radius 2 that distance is 4, and a
		// vehicle view then uses 0.5 * 4 + 10 = 12. The result is divided by scale, so a larger
		// scale moves the camera closer.
		Bounds bounds = Utilities.CalculateBounds(go);
		float radius = 0.5f * bounds.size.magnitude;
		float sinHalfFOV = Mathf.Sin(c.fieldOfView * Mathf.Deg2Rad / 2);
		float hypotenuse = radius / sinHalfFOV;
		Vector3 lookAtPos = bounds.center;
		if (weaponOnly)
		{
			// A turret on its own is framed closer (offset 5 instead of 10), from the side chosen
			// by the mode, and the camera aims 35% of the half-height above its centre.
			float camSide = (renderMode == RenderMode.Right) ? 1.0f : -1.0f;
			hypotenuse = 0.5f * hypotenuse + 5.0f;
			c.transform.localPosition = new Vector3(camSide * 5.0f, 2.0f, hypotenuse) / scale;
			lookAtPos += Vector3.up * bounds.extents.y * 0.35f;
		}
		else
		{
			hypotenuse = 0.5f * hypotenuse + 10.0f;
			// The non-Normal side views sit 10 units to either side and pull in to 75% of the
			// depth.
			if (renderMode != RenderMode.Normal)
			{
				float camSide = (renderMode == RenderMode.Right) ? 10.0f : -10.0f;
				c.transform.localPosition = new Vector3(camSide, 4.0f, hypotenuse * 0.75f) / scale;
			}
			else
			{
				c.transform.localPosition = new Vector3(-10.0f, 3.0f, hypotenuse) / scale;
			}
		}
		c.transform.LookAt(lookAtPos);
	}

	/// <summary>
	/// Returns the new angle: it turns 10 degrees per second normally, with a quick spin every 2–7
	/// s that lasts 0.6 s. rotTime holds the next spin start across calls; pass a negative value to
	/// start the schedule.
	/// </summary>
	public float UpdateVehicleRotation(float rot, ref float rotTime)
	{
		const float kRotTimeSpeed = 0.6f;

		if (rotTime < 0.0f || Time.time > rotTime + kRotTimeSpeed)
		{
			// The next spin is scheduled at a random delay once the current window has passed.
			rotTime = Time.time + Random.Range(2.0f, 7.0f);
		}

		if (Time.time > rotTime && Time.time < rotTime + kRotTimeSpeed)
		{
			// The window position t in 0..1 becomes a triangle 0→0.5→0, scaled by 1/0.3 and capped
			// at 1. Speed therefore ramps up to 200 deg/s over 0.18 s, holds until 0.42 s, then
			// ramps down. For example, 0.09 s into the window gives t = 0.15, factor 0.5 and 100
			// deg/s.
			float rotFactor = (Time.time - rotTime) / kRotTimeSpeed;
			rotFactor = 0.5f - Mathf.Abs(0.5f - rotFactor);
			rotFactor = Mathf.Min(1.0f, rotFactor / 0.3f);
			rot += Time.deltaTime * Mathf.Lerp(0.0f, 200.0f, rotFactor);
		}
		else
		{
			rot += Time.deltaTime * 10.0f;
		}
		return rot;
	}

	private void FixLights()
	{
		// Go through the lights and make sure they're restricted to the
		// alt rendering layer, so they don't light up the main scene.
		object[] lights = FindObjectsOfType(typeof(Light));
		int altRenderLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerAltRender);
		foreach (object o in lights)
		{
			Light l = (Light)o;
			// Lights under this renderer's own root keep the alt layer; all other lights lose that
			// bit from their culling mask.
			if (l.transform.root != base.transform)
			{
				l.cullingMask &= ~altRenderLayerMask;
			}
		}
	}
	#endregion
}
