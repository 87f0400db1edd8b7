/*
 * Holds the Text, Error and optional Texture of one Facebook call, all set once in the
 * constructor. Error and Texture default to null.
 */
using UnityEngine;

namespace Valbezo
{
    public class ValbezoFBResult
    {

        public ValbezoFBResult(string data, string error = null, Texture2D texture = null)
        {
            Text = data;
            Error = error;
            Texture = texture;
        }

        public string Error { get; private set; }

        public string Text { get; private set; }

        public Texture2D Texture { get; private set; }
    }
}
