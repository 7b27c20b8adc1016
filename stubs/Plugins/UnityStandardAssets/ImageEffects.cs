// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): plain camera
// components that keep the values set on them and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public int iterations = 3;
		public float blurSpread = 0.6f;
		public bool Freezed { get; private set; }
		public void Freeze(bool freeze) { Freezed = freeze; }
	}

	public class Bloom : MonoBehaviour { }

	public class Vignette : MonoBehaviour
	{
		public float VignettePower { get; set; }
	}
}
