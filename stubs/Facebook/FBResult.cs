/*
 * Stand-in for FBResult of the Facebook SDK for Unity (6.x): the answer of a call, its text (JSON),
 * its error (null on success) and, for a picture, its texture.
 */
using System;
using UnityEngine;

public class FBResult : IDisposable
{
	public FBResult(string text, string error = null, Texture2D texture = null)
	{
		Text = text;
		Error = error;
		Texture = texture;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }

	public Texture2D Texture { get; private set; }

	public void Dispose()
	{
	}
}
