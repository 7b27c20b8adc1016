/*
 * Shows or hides tagged children of a layer owner. ShowHideChildren finds every component of this
 * type under the owner, including inactive ones. Each one stays active only if any of its tags is
 * in the owner's layer set, so one with no tags, or facing an empty set, is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIShowHideChildren : MonoBehaviour
{
    [SerializeField]
    private string[] m_layers;

    public static void ShowHideChildren( UIShowHideChildrenLayerIfc layerIfc )
    {
        UIShowHideChildren[] showHideChildrens = layerIfc.gameObject.GetComponentsInChildren<UIShowHideChildren>( true );
        for( int i = 0 ; i < showHideChildrens.Length ; ++i )
        {
            showHideChildrens[ i ].ApplyLayers( layerIfc.Layers );
        }
    }

    private void ApplyLayers( HashSet<string> layers )
    {
        for( int i = 0 ; i < m_layers.Length ; ++i )
        {
            if( layers.Contains( m_layers[ i ] ) )
            {
                gameObject.SetActiveIfNotActive( true );
                return;
            }
        }
        gameObject.SetActiveIfNotActive( false );
    }
}
