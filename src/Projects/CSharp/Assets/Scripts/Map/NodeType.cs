// a street map node's kind and its point of interest (as the street map and the server name them)
public enum NodeType { City, Road, Ambush, Shelter }

public enum POIType { none, production, ambush, treasure, pve, revenge, rival }
