using System.Collections.Generic;
using UnityEngine;

// Sprites by their Resources path, loaded once
public class SpriteStash : SingletonMono<SpriteStash>
{
	private Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

	public Sprite GetSprite(string path)
	{
		Sprite sprite;
		if (!m_sprites.TryGetValue(path, out sprite))
		{
			sprite = Resources.Load(path, typeof(Sprite)) as Sprite;
			DebugUtils.DevAssert(sprite != null, "sprite not found: " + path);
			m_sprites[path] = sprite;
		}
		return sprite;
	}
}
