/*
 * Plain data holder that pairs an audio group with a channel number and a validity flag.
 */
using UnityEngine;

public class AudioChannel
{
	public AudioController.AudioGroup group;
	public int channel;
	public bool valid;
}
