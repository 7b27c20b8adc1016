// The game's scenes (loaded by name), server modes (flags, tested with &) and build modes.
public enum Scenes
{
	Invalid,
	AppStart,
	Map,
	Combat,
	ResetConnection,
	NoNetwork,
	NewBuild
}

[System.Flags]
public enum ServerMode
{
	Invalid = 0,
	SpreadSheet = 1,
	Local = 2,
	LocalServer = 4,
	DevServer = 8,
	VipServer = 16,
	BetaProdServer = 32
}

public enum BuildMode
{
	Development,
	Integration,
	Nightly,
	Vip,
	Beta,
	Production
}
