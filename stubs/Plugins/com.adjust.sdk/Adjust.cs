// Stand-in for the Adjust attribution plug-in: the Adjust component of the start scene. There is no attribution
// service: it sits on its object and reports nothing.
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
	}
}
