/*
 * Computes MD5 digests of byte arrays, ASCII strings or whole files and returns each as an
 * uppercase hex string. Every path ends in CreateTheHash. A missing or unreadable file is logged,
 * and the hash of a fixed message string is returned instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;

public static class MD5CheckSumGenerator
{
	// Create an md5 sum string of this binary blob
	public static string Create(byte[] byteArray)
	{
		return CreateTheHash(byteArray);
	}

	// Create an md5 sum string based upon a string
	public static string Create(string textString)
	{
		// Encoding.ASCII replaces any non-ASCII character with '?', so strings that differ only in
		// such characters hash the same.
		byte[] byteArray = Encoding.ASCII.GetBytes(textString);
		return CreateTheHash(byteArray);
	}

	// Create an md5 sum string of a file
	public static string CreateFromFile(string path)
	{
		if (File.Exists(path))
		{
			FileStream readIn = File.Open(path, FileMode.Open, FileAccess.Read);
 
			if (readIn != null && readIn.CanRead)
			{
				// The whole file is loaded into memory before hashing.
				byte[] readInByteArray = new byte[readIn.Length];
				int howBig = (int)readIn.Length;
 
				readIn.Read(readInByteArray, 0, howBig);
 
				readIn.Close();
				return Create(readInByteArray);
			}
 
			Debug.LogError("MD5 - CreateFromFile(" + path + ") - has failed.  File cannot be opened.");
			return Create("Error has occured.");
 
		}
		else
		{
			Debug.LogError("MD5 - CreateFromFile(" + path + ") - has failed.  File was not found.");
			return Create("Error has occured.");
		}
	}
 
	private static string CreateTheHash(byte[] byteArray)
	{
		MD5 md5 = MD5.Create();
		byte[] hash = md5.ComputeHash(byteArray);
 
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			// "X2" writes each byte as two uppercase hex digits (0x0A becomes "0A"), so the
			// 16-byte digest gives a 32-character string.
			sb.Append(hash[i].ToString("X2"));
		}
 
		return sb.ToString();
	}
}
