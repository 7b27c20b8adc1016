// Localization keys named in code
public static class LSKeys
{
	public const string UiNewBuildDesc = "tr.ui.new_build_desc";
	public const string UiNewBuildGoAndroid = "tr.ui.new_build_go_android";
	public const string UiNonetworkTitle = "tr.ui.nonetwork_title";
	public const string UiNonetworkRetry = "tr.ui.nonetwork_retry";
	public const string UiMissingResources0GetNow = "tr.ui.missing_resources_0_get_now";
}
