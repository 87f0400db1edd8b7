/*
 * Talks to a remote service through three calls: one lists other games, one records that this
 * device plays this game, and one lists the games this device has played. Each call serializes a
 * small dictionary to JSON, encrypts and base64-encodes it, posts it, and starts a coroutine that
 * waits for the reply, decrypts it and passes a result to the caller's callback. The class is not
 * a MonoBehaviour, so Init creates a GameObject with a WebCoroutiner to run those coroutines. The
 * game id sent comes from build config, with a fixed fallback.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class ValbezoGetMoreGames {

    private const string GMGSERVER_ENDPOINT = "https://getmoregames.example/GetMoreGamesEndPoint.svc/";
    private const string GMGSERVER_GMG_SERVICE = "getmoregames";
    private const string GMGSERVER_UPDATE_PLAYER_GAMES_SERVICE = "updateplayergames";
    private const string GMGSERVER_GET_PLAYED_GAMES_SERVICE = "getplayedgames";

    /// <summary>
    /// Created on first access to Instance, which also runs Init that one time.
    /// </summary>
    private static ValbezoGetMoreGames _instance = null;
    private GameObject _coroutinerGameObject = null;

    /// <summary>
    /// Sent as "gameID" by the list and update calls.
    /// </summary>
    private string _gameID;

    private ValbezoGetMoreGames()
	{
	}

    // Instance getter
    public static ValbezoGetMoreGames Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ValbezoGetMoreGames();

                _instance.Init();
            }
            return _instance;
        }
    }

    private void Init()
    {
        _coroutinerGameObject = new GameObject("ValbezoGetMoreGamesCoroutiner");
        _coroutinerGameObject.AddComponent<WebCoroutiner>();



        // The config value wins whenever the key exists, even if it is empty; otherwise the fixed
        // default id is used.
        if (BuildConfigVariables.Instance.ContainsVariable("valbezo.gameID"))
        {
            this._gameID = BuildConfigVariables.Instance.GetVariable("valbezo.gameID");
       
        }
        else
        {
            this._gameID = "YetiOnFurry_iOS";
        }
    }

    /// <summary>
    /// ASCII encoding is enough because the encrypted payload is base64 text; giving WWW a body
    /// makes the request a POST.
    /// </summary>
    private WWW GetWWWFromDict(IDictionary<string, string> dict, string url)
    {

        ASCIIEncoding encoding = new ASCIIEncoding();

        string json = MiniJSON.Json.Serialize(dict);
        byte[] body = encoding.GetBytes(EncryptorDecryptor.Instance.EncryptAndBase64(json, null));
        return new WWW(url, body);
    }


    public void GetMoreGamesServiceCall(Action<List<BeanGetMoreGames>> callback)
    {


        IDictionary<string, string> dict = new Dictionary<string, string>()
        {
            {"gameID", this._gameID}
        };

        WWW www = GetWWWFromDict(dict, GMGSERVER_ENDPOINT + GMGSERVER_GMG_SERVICE);

        // The request is already under way once WWW is created; the coroutine only waits for it
        // and handles the reply.
        _coroutinerGameObject.GetComponent <WebCoroutiner>().StartCoroutine(GetMoreGamesCallback(www, callback));

    }

    private IEnumerator GetMoreGamesCallback(WWW www, Action<List<BeanGetMoreGames>> callback)
    {

        yield return www;

        // A transport error gives callback(null), while a reply with no usable entries gives an
        // empty list, so null on its own means the request failed.
        if (www.error != null)
        {
            ValbezoDebug.Log("[ValbezoGetMoreGames] GetMoreGamesCallback Error : " + www.error + " With URL : " + www.url);
            callback(null);
        }
        else if (www.text != null)
        {
            string decryptedWWWText = EncryptorDecryptor.Instance.DecryptAndBase64(www.text, null);
            ValbezoDebug.Log("[ValbezoGetMoreGames] GetMoreGamesCallback Result : " + decryptedWWWText);




            List<BeanGetMoreGames> listToReturn = new List<BeanGetMoreGames>();


            // The as-cast turns a reply that is not a JSON object into null rather than an
            // exception; entries lacking any of gameID, pictureURL or link are skipped, and values
            // are converted with ToString.
            Dictionary<string, object> resultAsDictionary = MiniJSON.Json.Deserialize(decryptedWWWText) as Dictionary<string,object>;

            if (resultAsDictionary != null && resultAsDictionary.ContainsKey("games"))
            {
                List<object> games = resultAsDictionary["games"] as List<object>;
                if (games != null)
                {
                    foreach (object game in games)
                    {
                        Dictionary<string, object> gameAsDict = game as Dictionary<string, object>;

                        if (gameAsDict != null && gameAsDict.ContainsKey("gameID") && gameAsDict.ContainsKey("pictureURL") && gameAsDict.ContainsKey("link"))
                        {
                            listToReturn.Add(new BeanGetMoreGames(gameAsDict["gameID"].ToString(), gameAsDict["pictureURL"].ToString(), gameAsDict["link"].ToString()));

                        }
                    
                    }
                }
            }

            // Called once with the built list, in the order of the reply's array, possibly empty.
            callback(listToReturn);

        }// ELSE IF != NULL
    }

    public void UpdatePlayerGamesServiceCall(Action<bool> callback)
    {
        IDictionary<string, string> dict = new Dictionary<string, string>()
        {
            {"playerID", SystemInfo.deviceUniqueIdentifier},
            {"gameID", this._gameID}
        };
        WWW www = GetWWWFromDict(dict, GMGSERVER_ENDPOINT + GMGSERVER_UPDATE_PLAYER_GAMES_SERVICE);

        _coroutinerGameObject.GetComponent<WebCoroutiner>().StartCoroutine(UpdatePlayerGamesCallback(www, callback));
    }

    /// <summary>
    /// Callback is issued whether or not an error has occurred. 
    /// Error should not be displayed to the user, but is simply logged along with the request in the table used to track statistics.
    /// Is the callback, the app should look for the message 'Update Ok' to determine the success of the process. 
    /// In the event of an error the message will not exist. Error code 400 will be displayed.
    /// </summary>
    private IEnumerator UpdatePlayerGamesCallback(WWW www, Action<bool> callback)
    {
        yield return www;

        if (www.error != null)
        {
            ValbezoDebug.Log("[ValbezoGetMoreGames] UpdatePlayerGamesCallback Error : " + www.error + " With URL : " + www.url);
            callback(false);
        }
        else if (www.text != null)
        {
            string decryptedWWWText = EncryptorDecryptor.Instance.DecryptAndBase64(www.text, null);
            ValbezoDebug.Log("[ValbezoGetMoreGames] GetMoreGamesCallback Result : " + decryptedWWWText);

            // Success needs the decrypted reply to be exactly "Update Ok"; any other text, an
            // error message from the server included, gives false.
            if (decryptedWWWText == "Update Ok")
            {
                callback(true);
            }
            else
            {
                callback(false);
            }


        }// ELSE IF != NULL
        
    }

    public void GetPlayedGamesServiceCall(Action<List<string>> callback)
    {

        IDictionary<string, string> dict = new Dictionary<string, string>()
        {
            {"playerID", SystemInfo.deviceUniqueIdentifier}
        };
        WWW www = GetWWWFromDict(dict, GMGSERVER_ENDPOINT + GMGSERVER_GET_PLAYED_GAMES_SERVICE);

        _coroutinerGameObject.GetComponent<WebCoroutiner>().StartCoroutine(GetPlayedGamesCallback(www, callback));

    }

    private IEnumerator GetPlayedGamesCallback(WWW www, Action<List<string>> callback)
    {
        yield return www;

        if (www.error != null)
        {
            ValbezoDebug.Log("[ValbezoGetMoreGames] GetPlayedGamesCallback Error : " + www.error + " With URL : " + www.url);
            callback(null);
        }
        else if (www.text != null)
        {
            string decryptedWWWText = EncryptorDecryptor.Instance.DecryptAndBase64(www.text, null);
            ValbezoDebug.Log("[ValbezoGetMoreGames] GetPlayedGamesCallback Result : " + decryptedWWWText);
            List<string> listToReturn = new List<string>();

            /*
             * {"PlayedGames":["YetiCastle_iOS"]}
             */

            Dictionary<string, object> resultAsDictionary = MiniJSON.Json.Deserialize(decryptedWWWText) as Dictionary<string, object>;
            // Handled like the games list: a transport error gives null, a missing or non-array
            // "PlayedGames" gives an empty list, and each element is added through ToString.
            if (resultAsDictionary != null && resultAsDictionary.ContainsKey("PlayedGames"))
            {
                List<object> playedGamesAsObjectList = resultAsDictionary["PlayedGames"] as List<object>;

                if (playedGamesAsObjectList != null)
                {
                    foreach (object playedGameObject in playedGamesAsObjectList)
                    {
                        listToReturn.Add(playedGameObject.ToString());
                    }
                }
            }
            callback(listToReturn);

        }
    }


}
