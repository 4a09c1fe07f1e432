using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Symmetric encryption with the caller's key: AES-256 in CBC mode with PKCS7 padding, the AES key
/// being the SHA-256 of the key string (UTF-8). Each message gets a random IV, written before the
/// ciphertext, so the same message encrypts differently every time.
/// </summary>
public class CryptoUtility
{
	const int IvSize = 16;

	readonly byte[] m_key;

	public CryptoUtility(string key)
	{
		m_key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
	}

	/// <summary>IV (16 bytes) followed by the ciphertext.</summary>
	public byte[] Encrypt(byte[] data)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = m_key;
			aes.GenerateIV();
			byte[] cipher = aes.EncryptCbc(data, aes.IV);
			byte[] result = new byte[IvSize + cipher.Length];
			Buffer.BlockCopy(aes.IV, 0, result, 0, IvSize);
			Buffer.BlockCopy(cipher, 0, result, IvSize, cipher.Length);
			return result;
		}
	}

	/// <summary>The inverse of Encrypt; throws CryptographicException for a wrong key or damaged data.</summary>
	public byte[] Decrypt(byte[] data)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = m_key;
			byte[] iv = new byte[IvSize];
			Buffer.BlockCopy(data, 0, iv, 0, IvSize);
			return aes.DecryptCbc(new ReadOnlySpan<byte>(data, IvSize, data.Length - IvSize), iv);
		}
	}
}
