// Stand-in for the Helpshift help desk plug-in (HelpshiftSdk). There is no help desk: install and the calls
// are accepted, no notification is ever waiting, and showing FAQs or a conversation shows nothing.
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk s_instance;
		public static HelpshiftSdk getInstance() => s_instance ??= new HelpshiftSdk();
		public void install(string apiKey, string domainName, string appId, Dictionary<string, object> config) { }
		public void setUserIdentifier(string identifier) { }
		public int getNotificationCount(bool isAsync) => 0;
		public void showConversation(Dictionary<string, object> config) { }
		public void showFAQs(Dictionary<string, object> config) { }
		public void updateMetaData(Dictionary<string, object> metaData) { }
	}
}
