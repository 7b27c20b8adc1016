/*
 * Hands this game object back to its pool once the delay given to Init passes.
 */
using UnityEngine;

//自动释放[对象池中的物体]
public class AutoRelease : MonoBehaviour {
    private int m_poolID;

	public void Init(int poolID,float time)
    {
        m_poolID = poolID;
        // Invoke finds AutoReleaseMe by its name, so renaming that method stops the release.
        Invoke("AutoReleaseMe", time);
    }

    private void AutoReleaseMe()
    {
        SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, this.gameObject);
    }
}
