/*
 * Base page; subclasses override the empty HandleRequest to fill the response.
 */
namespace g
{
	public class httppage : ihttppage
	{
		public virtual void HandleRequest(http_request Request, http_response Response)
		{
		}
	}
}
