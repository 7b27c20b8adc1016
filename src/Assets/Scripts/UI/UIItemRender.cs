/*
 * Renders a vehicle, with or without a weapon, into a private RenderTexture through the shared
 * UIVehicleRender and shows it in a RawImage. Init records what to draw and can size the texture
 * from the image's share of the HUD. Rendering then runs every frame in Automatic mode, or through
 * ManualUpdate in the other modes. The texture and the spawned model are released on disable or
 * destroy, and the image stays hidden until the first render.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIItemRender : MonoBehaviour
{
	public enum RenderMode
	{
		Manual,
		Button,
		CombatButton,
		Automatic
	}

	[SerializeField] private RawImage m_image;
	[SerializeField] private bool m_renderFloor;
	[SerializeField] private bool m_forceAA;
	[SerializeField] private bool m_rotate;
	[SerializeField] private RenderMode m_renderMode = RenderMode.Automatic;
	[SerializeField] private int m_textureSize = 1024;
	[SerializeField] private bool m_nextPowerOfTwo;
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private bool m_ignoreDevicePerf;
	[SerializeField] private float m_scale = 1f;
	[SerializeField] private bool m_fixedSize = false;

	private string m_vehicleID;
	private ConfigWeapon m_configWeapon;
	private RenderTexture m_itemTextureRT;
	private float m_itemRotation;
	private float m_itemRotationTime = -1f;
	private GameObject m_itemGO;
	private bool m_initialized;
	private bool m_grayScale;

	public Color ImageColor
	{
		get { return m_color; }
		set { m_color = value; }
	}

	private void Awake()
	{
		#region Assert section
		DebugUtils.Assert(m_image != null, "m_image");
		#endregion

		m_image.gameObject.SetActive(false);

		// Per-instance material, so _GrayScale affects only this image.
		m_image.material = new Material(m_image.material);
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
		if(m_itemTextureRT != null)
		{	
			RenderTexture.active = null;
			Destroy(m_itemTextureRT);
			m_itemTextureRT = null;
		}
		
		DestroyModel();

		if(m_image != null)
			m_image.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		// Reuses the disable cleanup; its null checks let it run again after a disable has already
		// released everything.
		OnDisable();
	}

	public void Init(string vehicleID, ConfigWeapon configWeapon)
	{
		// Discards the current model when the vehicle ID changes, when a weapon is added or
		// removed, or when the weapon ID changes, so the next render builds a fresh one.
		if(m_vehicleID != vehicleID || (configWeapon == null && m_configWeapon != null) || (configWeapon != null && m_configWeapon == null) || (m_configWeapon != null && configWeapon != null && m_configWeapon.ID != configWeapon.ID))
			DestroyModel();

		m_vehicleID = vehicleID;
		m_configWeapon = configWeapon;
		m_initialized = true;
		// The image stays transparent until a render returns a model.
		m_image.color = Color.clear;

		if(!m_fixedSize)
		{
			if(m_renderMode == RenderMode.Button || m_renderMode == RenderMode.CombatButton)
			{
				float totalWidth = m_renderMode == RenderMode.Button ? SingletonMono<UIMap>.Instance.HUD.GetComponent<RectTransform>().GetWidth() : SingletonMono<CombatUIController>.Instance.HudIndicators.GetWidth();
				// Converts the image's share of the HUD to screen pixels and clears the lowest bit
				// to keep the size even. An image 100 wide in a 1000-wide HUD on a 1930-pixel
				// screen gives 193, then 192, and with m_nextPowerOfTwo 192 rounds up to 256.
				m_textureSize = (int)(m_image.rectTransform.GetWidth() / totalWidth * Screen.width) & (~1);

				if(m_nextPowerOfTwo)
					m_textureSize = Mathf.RoundToInt(Mathf.Pow(2f, Mathf.Ceil((Mathf.Log(m_textureSize) / Mathf.Log(2f)))));
			}
		}
	}

	private void Update()
	{
		if(SingletonMonoPersistent<GameApplication>.Created && SingletonMono<UIVehicleRender>.Created && m_renderMode == RenderMode.Automatic && m_initialized)
			RenderItem();
	}

	public void ManualUpdate()
	{
		if(m_initialized)
			RenderItem();
	}


	public void DestroyModel()
	{
		if(m_itemGO != null && SingletonMono<UIVehicleRender>.Created)
		{
			SingletonMono<UIVehicleRender>.Instance.DestroyModel(m_itemGO);
			m_itemGO = null;
		}
	}

	public void GrayScale(bool grayScale)
	{
		m_grayScale = grayScale;
		if (m_grayScale)
		{
			m_image.material.SetFloat("_GrayScale", 1);
		}
		else
		{
			m_image.material.SetFloat("_GrayScale", 0);
		}
	}

	private void RenderItem()
	{
		int textureSizeDevice = m_textureSize;
		// Devices at performance level 4 or lower render at half size, and level 7 and up always
		// use anti-aliasing.
		if(!m_ignoreDevicePerf && SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel <= 4)
			textureSizeDevice /= 2;

		bool forceAA = m_forceAA || SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel >= 7;

		if(m_itemTextureRT == null || !m_itemTextureRT.IsCreated())
		{
			// The texture's size is fixed when it is first allocated, so later size changes take
			// effect only after OnDisable destroys it. A texture that exists but has lost its
			// contents is recreated at its old size.
			if(m_itemTextureRT == null)
				m_itemTextureRT = new RenderTexture(textureSizeDevice, textureSizeDevice, 24);
			
			m_itemTextureRT.Create();
		}

		UIVehicleRender.RenderMode renderMode;
		// Manual and Automatic both render with the UI mode.
		switch(m_renderMode)
		{
		case RenderMode.Button:
			renderMode = UIVehicleRender.RenderMode.Button;
			break;
		case RenderMode.CombatButton:
			renderMode = UIVehicleRender.RenderMode.CombatButton;
			break;
		default:
			renderMode = UIVehicleRender.RenderMode.UI;
			break;
		}

		m_itemGO = SingletonMono<UIVehicleRender>.Instance.RenderVehicle(m_itemGO, m_vehicleID, m_configWeapon, m_itemTextureRT, m_itemRotation, m_renderFloor, renderMode, m_scale, forceAA);
		if(m_itemGO != null)
			m_image.color = m_color;
		else
			m_image.color = Color.clear;

		m_image.texture = m_itemTextureRT;
		m_image.gameObject.SetActive(true);

		if (m_rotate)
		{
			m_itemRotation = SingletonMono<UIVehicleRender>.Instance.UpdateVehicleRotation(m_itemRotation, ref m_itemRotationTime);
		}
		GrayScale(m_grayScale);
	}
}
