using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Web;

using TelbeTra.Util;
using TelbeTra.Base;

namespace TelbeTra.Util{

	public class EncryptUtil{
	
		// Default configuration Settings for Encryption Util i.e Secret Key and initial vector from Constants
		static private DESCryptoServiceProvider key;

		public EncryptUtil()
		{
			key = new DESCryptoServiceProvider();
			key.Key = Constants.DES_KEY;
			key.IV = Constants.DES_IV;
		}

		/**
		 * Changes Secret DES Key
		 * 
		 * @name changeKey
		 * @param parameter - byte[] newKey
		 * @return void
		 * 
		 **/

		public void changeKey(byte[] newKey){
			key.Key = newKey;

		}


		/**
		 * Changes Initial Vector
		 * 
		 * @name changeIV
		 * @param parameter - byte[] newIV
		 * @return void
		 * 
		 **/
		public void changeIV(byte[] newIV){
			key.IV = newIV;

		}

		/**
		 * Reverts to default Secret DES Key and Initial Vector Settings during creation of Instance
		 * 
		 * @name resetKey
		 * @param parameter - None
		 * @return void
		 * 
		 **/

		public void resetKey(){
			key.Key = Constants.DES_KEY;
			key.IV = Constants.DES_IV;

		}

		/*
		 * Encrypt method takes "string as input text/data which is then converted into desired CypherText/Encryted
		 * value of type byte array
		 * @PlainText - represent a string which needs to be Encrypted 
		 * one that can be stored in Data base 
		 * @return type - byte[] array
		 * 
		 **/

		public byte[] Encrypt(String PlainText)
		{
			// Initailsing and instance of MemoryStream before encryption 			
			MemoryStream memoryStream = new MemoryStream();
			
			// Wrapping the memory stream before encryption with CryptoStream to stream binary data of type "System.Byte"
			CryptoStream cryptographicStream = new CryptoStream(memoryStream, key.CreateEncryptor(), CryptoStreamMode.Write);

			// Now Wrapping the above instance reading the cryptographic stream with a StreamWriter object
			StreamWriter streamWriter = new StreamWriter(cryptographicStream);

			// WriteLine method of (StreamWriter class) is used to write a plaintext to cryptographic stream (System.IO.StreamWriter object).
			streamWriter.WriteLine(PlainText);

			// Closing streamWriter
			streamWriter.Close();

			// Closing cryptoStream
			cryptographicStream.Close();

			// Saving ouput of previous write operations to an array representing the encrypted data
			byte[] CypherText = memoryStream.ToArray();

			// Closing memory stream
			memoryStream.Close();

			// Returns encrypted byte array representation of input string
			return CypherText;
		}

		/*
		 * Decrypt method takes Cyphertext of type byte[] that needs to be decrypted
		 * and converted into it original form
		 * @CypherText - represent a byte[] which needs to be Decrypted
		 * one that can be stored in Data base 
		 * @return type - string value that represents its original value before encryption
		 * 
		 **/

		public String Decrypt(byte[] CypherText)
		{
			// Initailsing and instance of MemoryStream before encryption and initialsing the instance of the CypherText
			MemoryStream memoryStream = new MemoryStream(CypherText);
			
			// Wrapping the memory stream after encryption with CryptoStream to stream binary data of type "System.Byte"
			CryptoStream cryptographicStream = new CryptoStream(memoryStream, key.CreateDecryptor(), CryptoStreamMode.Read);

			// Now Wrapping the above instance reading the cryptographic stream with a StreamReader object
			StreamReader streamReader = new StreamReader(cryptographicStream);
			
			// Reads a line of characters from the current stream and returns the data as a string by bytes being created.
			string PlainText = streamReader.ReadLine();
			
			// Closing StreamReader instance 
			streamReader.Close();

			// Closing cryptographicStream
			cryptographicStream.Close();

			// Closing Memorystream
			memoryStream.Close();

			// Returns string corresponding to original value before encryption
			return PlainText;
		}

		/*
		 * ConvertByteArrayToString method takes a bytearray and converts it to a string
		 * ie values of bytes are collected character by character in a string and return
		 * @param - aByteArray -  A byte array
		 * @returntype - string representing the chars corresponding to bytes in byte array
		 **/
		
		public static string convertByteArrayToString(byte[] aByteArray)
		{
			//String Buffer object
			StringBuilder sb = new StringBuilder();			

			for (var i=0; i < aByteArray.Length; i++)
			{
				// Appending character representation of the byte at the index position in given byte[] the string buffer
				sb.Append((char)aByteArray[i]);			
			}

			// Returns string representaion of bytes in the string
			return sb.ToString();
		}


		/*
		 * convertStringToByteArray method takes a string and converts into a bytearray
		 * ie string characters are collected byte by byte in a byte[]
		 * and returned for the given collection of string
		 * @param - aString -  treated as collection of char representing a string
		 * @returntype - byte[] representing the char corresponding to bytes in string
		 **/
		public static byte[] convertStringToByteArray(string aString)
		{			
			// Initalising byte array with one byte per character
			byte[] aByteArray = new byte[aString.Length];

			//Initalising and instantiating character array
			char[] chars = aString.ToCharArray();

			for (var i=0; i < aString.Length; i++)
			{
				char ch = chars[i];				
				aByteArray[i] = (byte)ch;							
			}

			//Returns byte array conversion corresponding a given string of bytes 
			return aByteArray;
		}

	}

}
