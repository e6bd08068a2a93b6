/*
 * Pairs a user parameter ID with the template instance it belongs to.
 */
namespace CaveIn
{
	public class UserParamRequest
	{
		public int UserParamID;
		public TemplateInstance Instance;
		public UserParamRequest(int param, TemplateInstance inst)
		{
			UserParamID = param;
			Instance = inst;
		}
	}
}
