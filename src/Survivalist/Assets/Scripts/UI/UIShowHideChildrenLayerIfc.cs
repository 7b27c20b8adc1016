using System.Collections.Generic;
using UnityEngine;

// A layout whose UIShowHideChildren show only the children of its current layers
public interface UIShowHideChildrenLayerIfc
{
	GameObject gameObject { get; }
	HashSet<string> Layers { get; }
}
