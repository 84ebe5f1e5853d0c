using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Request signing: MD5 digests and AES (CBC, PKCS7, Base64) with a key made from the token.
/// </summary>
public static class Security
{
	/// <summary>
	/// 32 lowercase hex characters of the UTF-8 text's MD5.
	/// </summary>
	public static string Md5(string text)
	{
		return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
	}

	public static string AES_encrypt(string text, string key)
	{
		using (Aes aes = MakeAes(key))
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
		}
	}

	public static string AES_decrypt(string cipher, string key)
	{
		using (Aes aes = MakeAes(key))
		{
			byte[] data = Convert.FromBase64String(cipher);
			return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
		}
	}

	// The key is the SHA-256 of the token and the IV its MD5.
	static Aes MakeAes(string key)
	{
		byte[] keyBytes = Encoding.UTF8.GetBytes(key);
		Aes aes = Aes.Create();
		aes.Key = SHA256.HashData(keyBytes);
		aes.IV = MD5.HashData(keyBytes);
		return aes;
	}
}
