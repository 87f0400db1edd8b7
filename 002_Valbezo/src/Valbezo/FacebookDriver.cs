/*
 * Contract for a social network driver. It is initialized with an app id and a callback, logs in
 * with a scope, calls graph paths with DELETE, GET or POST, posts feed stories and sends app
 * requests. Results come back through ValbezoFacebookDelegate as a ValbezoFBResult, and the
 * optional arguments default to null or empty strings.
 */
namespace Valbezo
{
    public delegate void ValbezoFacebookDelegate(ValbezoFBResult result);

    internal interface FacebookDriver
    {
        void Initialize(string appId, System.Action initCompleted);

        bool IsLoggedIn { get; }
        string AccessToken { get; }

        void Login(string scope, ValbezoFacebookDelegate onLoginComplete);
        void Logout();
        void API(string graphPath, ValbezoHttpMethod httpMethod, System.Collections.Generic.Dictionary<string, string> parameters = null, ValbezoFacebookDelegate completionHandler = null);
        void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, System.Collections.Generic.Dictionary<string, string[]> properties, ValbezoFacebookDelegate callback);
        void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", ValbezoFacebookDelegate callback = null);
    }

    public enum ValbezoHttpMethod
    {
        DELETE, GET, POST
    }
}
