public static class Layout
{
	public const string back = UIShowHide.Back;
	public const string map = UIShowHide.BottomLayout;
	public const string outOfPremium = "outOfPremium";
	public const string missionWelcome = "missionWelcome";
	public const string productionMissingResourcesPopUp = "productionMissingResourcesPopUp";
}
