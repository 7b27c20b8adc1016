/*
 * Base class for a pooled list of panels under this RectTransform. While enabled it subscribes to
 * inventory, UI and asset-bundle events. Each refresh deactivates every pooled panel with Clear
 * and then calls the virtual RebuildPanels, where subclasses call Acquire once per panel. Acquire
 * reactivates the first inactive panel or instantiates the prefab, so the pool only grows to the
 * largest count ever needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(RectTransform) )]
[ExecuteInEditMode]
public class UIScrollContent : MonoBehaviour
{
    [SerializeField]
    private GameObject m_prefab;

    [SerializeField]
    [Range( 0 , 20 )]
    private int m_testAmount = 0;

    // acquire returned these.
    private List< GameObject > m_listChildren = new List< GameObject >( );

    protected virtual void Awake( )
    {
        DebugUtils.Assert( m_prefab != null , "m_prefab panel component not set" );
    }

    protected void Update( )
    {
    }

    protected void OnEnable( )
    {
      UIMapEvents.OnUpdateInventory += OnUpdateInventory;
      UIMapEvents.OnUpdateUI += OnUpdateUI;
      UIMapEvents.OnAssetBundleLoaded += OnAssetBundleLoaded;
    }

    protected void OnDisable( )
    {
      UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
      UIMapEvents.OnUpdateUI -= OnUpdateUI;
      UIMapEvents.OnAssetBundleLoaded -= OnAssetBundleLoaded;
    }

    public void OnUpdateInventory( )
    {
        // Skipped until the persistent application singleton exists, so events fired before
        // startup build nothing.
        if( !SingletonMonoPersistent< GameApplication >.Created )
        {
            return;
        }

        Clear( );
        RebuildPanels( );
    }
    
    public void OnUpdateUI()
    {
        OnUpdateInventory();
    }

    public void OnAssetBundleLoaded( )
    {
        // An asset bundle load triggers a rebuild only when the current layout is neither map nor
        // camp.
        if( UIShowHide.CurrentLayout != "map" && UIShowHide.CurrentLayout != "camp" )
        {
            OnUpdateInventory( );
        }
    }

    protected GameObject Acquire( )
    {
      foreach( GameObject gameObject in m_listChildren )
      {
        // An inactive panel counts as free. After Clear every panel is free, so the first N
        // Acquire calls reuse panels in list order.
        if( !gameObject.activeSelf ) 
        {
          gameObject.SetActive( true );
          return gameObject;
        }
      }
      GameObject instantiated = Instantiate( m_prefab );
      if( instantiated != null )
      {
        // worldPositionStays false keeps the prefab's local layout values under this transform.
        instantiated.transform.SetParent( this.transform , false );
        instantiated.SetActive( true );
        m_listChildren.Add( instantiated );
      }
      return instantiated;
    }

    public void Clear( )
    {
      foreach( GameObject gameObject in m_listChildren )
      {
        gameObject.SetActive( false );
      }
    }

    protected virtual void RebuildPanels( )
    {
    }

}
