/*
 * Holds one entry of the games list that ValbezoGetMoreGames builds from a server reply: a game
 * id, a picture address and a link, all plain strings with public getters and setters.
 */
using UnityEngine;

public class BeanGetMoreGames {

    private string gameID;
    private string pictureURL;
    private string link;


    /// <summary>
    /// Values are stored as given, with no null or format check.
    /// </summary>
    public BeanGetMoreGames(string gameID, string pictureURL, string link)
    {
        this.gameID = gameID;
        this.pictureURL = pictureURL;
        this.link = link;
    }



    #region Getters & Setters

    public string GameID
    {
        get
        {
            return this.gameID;
        }
        set
        {
            this.gameID = value;
        }
    }
    
    
    public string PictureURL
    {
        get
        {
            return this.pictureURL;
        }
        set
        {
            this.pictureURL = value;
        }
    }

    public string Link
    {
        get
        {
            return this.link;
        }
        set
        {
            this.link = value;
        }
    }

    #endregion


}
