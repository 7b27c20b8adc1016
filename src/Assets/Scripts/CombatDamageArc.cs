/*
 * A pooled indicator placed at a unit's ring that turns to face away from the attacker and fades
 * out over 1.5 seconds. Init keeps it only when both units, the renderer material and the host's
 * target helper exist and the host is alive; otherwise it returns to the pool at once. Each frame
 * it follows the host, cancels the host's current ring scaling, fades its alpha, and releases
 * itself when its time runs out or the host is killed.
 */
using UnityEngine;

public class CombatDamageArc : MonoBehaviour
{
  #region

  private CombatUnit m_host;
  private CombatUnit m_attacker;
  private Color m_color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
  private float m_duration = 1.5f;
  private float m_distance;
  private int m_poolID;
  private float m_startTime;
  private bool m_initalized;

  #endregion

  public void Init( CombatUnit host, CombatUnit attacker, int poolID )
  {
    m_host = host;
    m_attacker = attacker;
    m_poolID = poolID;
    m_startTime = Time.time;

    if ( host != null && attacker != null && GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null && m_host.TargetHelper != null && m_host.TargetHelper.gameObject != null && m_host.UnState == CombatUnit.UnitState.Alive )
    {
      m_initalized = true;
    }
    else
    {
      ObjectPoolManager.Instance.ReleasePoolObject( m_poolID, gameObject );
    }
  }

  protected void Update()
  {
    if ( !m_initalized )
    {
      return;
    }

    // Yaw is the XZ angle between the host and attacker positions turned a further 180 degrees.
    transform.rotation = Quaternion.Euler( 0, 180.0f + m_host.transform.position.x0z().GetAngleFromPointXZ( m_attacker.transform.position.x0z() ), 0 );

    Vector3 pos = m_host.transform.position;

    if ( m_host.TargetHelper != null )
    {
      pos.y = m_host.TargetHelper.gameObject.transform.position.y + 0.05f;
    }

    transform.position = pos;
    // Dividing by the current ring scale keeps the arc matched to the ring's original size however
    // the ring is scaled now.
    transform.localScale = m_host.OriginalRingScale * ( 1.0f / m_host.CurrentRingScale );

    float displayedTime = Time.time - m_startTime;
    // Alpha falls linearly from 1 to 0 over the duration. At 0.75 seconds it is 0.5.
    m_color.a = Mathf.Min( 1.0f - displayedTime / m_duration, 1.0f );
    GetComponent<Renderer>().material.color = m_color;

    if ( displayedTime >= m_duration || m_host.UnState == CombatUnit.UnitState.Killed )
    {
      ObjectPoolManager.Instance.ReleasePoolObject( m_poolID, gameObject );
      // Cleared so Update stops moving the object once it is back in the pool.
      m_initalized = false;
    }
  }
}
