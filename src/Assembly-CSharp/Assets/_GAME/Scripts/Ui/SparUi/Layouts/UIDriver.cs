/*
 * Shows one driver entry: portrait, name, stat, lock image, lock level and equipped marker. It
 * remembers the id given through SetID and passes that id to the UIDriverPopup singleton when
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDriver : MonoBehaviour
{
	[SerializeField] private Image m_image;
	[SerializeField] private Text m_name;
	[SerializeField] private Text m_stat;
	[SerializeField] private Image m_lockImage;
	[SerializeField] private Text m_lockLevel;
	[SerializeField] private GameObject m_equipped;
	
	private string m_id;
	
	public Image Image {
		get { return m_image; }
		set { m_image = value; }
	}
	public Text Name {
		get { return m_name; }
		set { m_name = value; }
	}
	public Text Stat {
		get { return m_stat; }
		set { m_stat = value; }
	}
	public Image LockImage {
		get { return m_lockImage; }
		set { m_lockImage = value; }
	}
	public Text LockLevel {
		get { return m_lockLevel; }
		set { m_lockLevel = value; }
	}
	public GameObject Equipped {
		get { return m_equipped; }
		set { m_equipped = value; }
	}

	void Awake()
	{
		DebugUtils.Assert(m_image != null, "m_image");
		DebugUtils.Assert(m_name != null, "m_name");
		DebugUtils.Assert(m_stat != null, "m_stat");
		DebugUtils.Assert(m_lockImage != null, "m_lockImage");
		DebugUtils.Assert(m_lockLevel != null, "m_lockLevel");
		DebugUtils.Assert(m_equipped != null, "m_equipped");

		// The portrait gets its own copy of its material, so later changes to this material affect
		// only this entry.
		m_image.material = new Material(m_image.material);
	}
	
	public void SetID(string id)
	{
		m_id = id;
	}
	
	public void Clicked()
	{
		// Passes whatever SetID last stored; if SetID was never called, the id is null.
		SingletonMono<UIDriverPopup>.Instance.DriverClicked(m_id);
	}
}
