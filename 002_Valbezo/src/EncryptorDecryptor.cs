/*
 * Encrypts the web-service bodies: AES (CBC, PKCS7) over UTF-8 text, carried as base64, the IV
 * first. The key is the SHA-256 of the given key text, or of the default one when it is null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class EncryptorDecryptor
{
	private const string DefaultKey = "EncryptorDecryptor.DefaultKey";

	private static EncryptorDecryptor _instance = null;
	public static EncryptorDecryptor Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new EncryptorDecryptor();
			}
			return _instance;
		}
	}

	public string EncryptAndBase64(string text, string key)
	{
		using (Aes aes = CreateAes(key))
		{
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes(text);
			byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			byte[] result = new byte[aes.IV.Length + cipher.Length];
			aes.IV.CopyTo(result, 0);
			cipher.CopyTo(result, aes.IV.Length);
			return Convert.ToBase64String(result);
		}
	}

	/// <summary>Null when the text is no valid encrypted body.</summary>
	public string DecryptAndBase64(string text, string key)
	{
		try
		{
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = CreateAes(key))
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}
		catch (Exception e)
		{
			ValbezoDebug.LogError("[EncryptorDecryptor] Can't decrypt: " + e.Message);
			return null;
		}
	}

	private static Aes CreateAes(string key)
	{
		Aes aes = Aes.Create();
		using (SHA256 sha = SHA256.Create())
		{
			aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? DefaultKey));
		}
		return aes;
	}
}
