using System.Security.Cryptography;
using System.Text;

namespace GarsaNex.Util;

/// <summary>
/// AES-256-CBC with PKCS7 padding, keyed by the SHA-256 of the given text; a ciphertext is the Base64 of
/// a 16-byte IV followed by the encrypted bytes.
/// </summary>
internal class AesHelper
{
	private readonly byte[] key;

	internal AesHelper(string text)
	{
		key = SHA256.HashData(Encoding.UTF8.GetBytes(text));
	}

	internal string Decrypt(string text)
	{
		var bytes = Convert.FromBase64String(text);
		using var aes = Aes.Create();
		aes.Key = key;
		return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
	}
}
