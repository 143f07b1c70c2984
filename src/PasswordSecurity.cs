/*
 * Builds salted password hashes: GenerateSalt returns random bytes as Base64. CreateHash decodes
 * that salt, puts it before the UTF-8 password bytes and returns the Base64 SHA-256 digest. The
 * same salt string is needed to recompute a matching hash.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class PasswordSecurity
{
	private const int SALT_LENGTH = 32;

	public static string GenerateSalt()
	{
		RandomNumberGenerator rng = new RNGCryptoServiceProvider();
		byte[] salt = new byte[SALT_LENGTH];
		rng.GetBytes(salt);

		// 32 bytes encode to 44 Base64 characters; the 32-byte digest from sha256 does too.
		return Convert.ToBase64String(salt);
	}

	public static string CreateHash(string clearPassword, string base64Salt)
	{
		// FromBase64String throws FormatException if the salt is not valid Base64.
		byte[] salt = Convert.FromBase64String(base64Salt);
		byte[] password = Encoding.UTF8.GetBytes(clearPassword);

		byte[] src = new byte[salt.Length + password.Length];

		// copy the salt and then the password into the salted password buffer
		Buffer.BlockCopy(salt, 0, src, 0, salt.Length);
		Buffer.BlockCopy(password, 0, src, salt.Length, password.Length);

		return sha256(src);
	}

	private static string sha256(byte[] bytes)
	{
		SHA256 sha = SHA256.Create();
		byte[] hash = sha.ComputeHash(bytes);

		return Convert.ToBase64String(hash);
	}
}
