/*
 * Contract for a page that handles a request, given its response object.
 */
using System.Web;

namespace g
{
    public interface ihttppage
    {
        void HandleRequest(http_request Request, http_response Response);
    }
}
