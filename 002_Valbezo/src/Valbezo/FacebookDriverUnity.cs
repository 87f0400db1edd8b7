using System.Collections.Generic;

namespace Valbezo
{
	/// <summary>
	/// Facebook Unity driver
	/// </summary>
	public class FacebookDriverUnity : FacebookDriver
	{
		/// <summary>
		/// Only these three methods are mapped; API throws KeyNotFoundException for any other
		/// ValbezoHttpMethod.
		/// </summary>
		private Dictionary<ValbezoHttpMethod, Facebook.HttpMethod> _fbHttpMethodDict;

		public FacebookDriverUnity()
		{
			_fbHttpMethodDict = new Dictionary<ValbezoHttpMethod, Facebook.HttpMethod>()
			{
				{ ValbezoHttpMethod.DELETE, Facebook.HttpMethod.DELETE },
				{ ValbezoHttpMethod.POST, Facebook.HttpMethod.POST },
				{ ValbezoHttpMethod.GET, Facebook.HttpMethod.GET }
			};
		}

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="appId">Facebook application id</param>
		public void Initialize(string appId, System.Action initCompleted)
		{
			bool debugMode = BuildConfigVariables.Instance.GetVariableAsBool("valbezo.facebook.log.enabled");
			// The third argument enables cookies; debugMode turns on SDK logging from the build
			// variable.
			FB.Init(delegate() { initCompleted(); }, appId, true, debugMode);
		}

		/// <summary>
		/// Get login status
		/// </summary>
		public bool IsLoggedIn
		{
			get
			{
				return FB.IsLoggedIn;
			}
		}

		/// <summary>
		/// Get access token
		/// </summary>
		public string AccessToken
		{
			get
			{
				return FB.AccessToken;
			}
		}

		private ValbezoFBResult GetValbezoFBResult(FBResult fbRes)
		{
			// Copies only Text, Error and Texture; anything else the SDK result carries is
			// dropped.
			return new ValbezoFBResult(fbRes.Text, fbRes.Error, fbRes.Texture);
		}

		/// <summary>
		/// Opens the Facebook login dialog.
		/// </summary>
		/// <param name='scope'>
		/// Comma delimited permission scope.
		/// </param>
		/// <param name='onLoginComplete'> 
		/// Called when the login process is complete. The callback should accept
		/// a result object containing Text, Error, and Texture. Texture will always be null.
		/// </param>
		public void Login(string scope, ValbezoFacebookDelegate onLoginComplete)
		{
			FB.Login(scope, result => { if (onLoginComplete != null) onLoginComplete(GetValbezoFBResult(result)); });
		}

		public void Logout()
		{
			FB.Logout();
		}

		/// <summary>
		/// Opens the Facebook Feed Dialog, with the given arguments. This is useful when you need to upload an image just by it's URL.
		/// The image will be passed in the "picture" argument to the FacebookDialog. Images that have faces will work best since images
		/// are cropped using an aspect ratio of (1.91:1).
		/// </summary>
		/// <param name="toId">ID of the person to receive the wall post. Empty string defaults to the authorized user</param>
		/// <param name="link">Hyperlink for the title of the post</param>
		/// <param name="picture">URL to an image to be used in the post</param>
		/// <param name="linkName">Name of the hyperlink in the post</param>
		/// <param name="linkCaption">Describe the link, appears below linkName</param>
		/// <param name="linkDescription">Describe the link, appears below linkCaption</param>
		/// <param name='reference'>
		/// A reference code you can specify alongisde the call, the server passes it back alongside the result.
		/// </param>
		/// <param name='properties'>
		/// The set of declared properties that the object supports. See
		/// http://developers.facebook.com/docs/reference/dialogs/feed/#giving_properties
		/// for more details.
		/// </param>
		/// <param name="callback"> Called when the feed operation completes.</param>
		public void Feed(
			string toId = "",
			string link = "",
			string linkName = "",
			string linkCaption = "",
			string linkDescription = "",
			string picture = "",
			string mediaSource = "",
			string actionName = "",
			string actionLink = "",
			string reference = "",
			Dictionary<string, string[]> properties = null,
			ValbezoFacebookDelegate callback = null)
		{

			FB.Feed(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, actionName, actionLink, reference, properties,
				result => { if (callback != null) callback(GetValbezoFBResult(result)); });
		}

		/// <summary>
		/// Opens the Facebook App Request Dialog
		/// </summary>
		/// <remarks>
		/// Supported on Web, Android, and iOS platforms.
		/// 
		/// The optional FacebookDelegate callback should accept a result object containing a Text field, an
		/// Error field, and a Texture field (null value). Both the Text and Error field will contain a
		/// jsonString of the form {request => string, to: [string array of user id's]} if successful.
		/// </remarks>
		public void AppRequest(
			string message,
			string[] to = null,
			string filtersNotImplemented = "",
			string[] excludeIds = null,
			int? maxRecipients = null,
			string data = "",
			string title = "",
			ValbezoFacebookDelegate callback = null)
		{

			// Always empty: the filter string from the caller is ignored.
			var filters = new List<object>();

			// FB Doco wrong or just SDK tests wrong. if don't specify this the dialog will pop saying: "to", [ ] is required
			if (to == null)
			{
				// A one-element array holding an empty string, not an empty array, is what keeps
				// the dialog open.
				to = new string[] { "" };
			}

			FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title,
				result => { if (callback != null) callback(GetValbezoFBResult(result)); });
		}

		/// <summary>
		/// A generic method for doing Facebook API calls
		/// </summary>
		public void API(string graphPath, ValbezoHttpMethod httpMethod, Dictionary<string, string> parameters = null, ValbezoFacebookDelegate callback = null)
		{
			// Parameters go last here because FB.API takes the callback before them.
			FB.API(graphPath, _fbHttpMethodDict[httpMethod], result => { if (callback != null) callback(GetValbezoFBResult(result)); }, parameters);
		}
	}
}
