/*
 * Base class for data objects with tamper checks. A subclass's GenerateKey builds a key from its
 * fields, LockProperties stores that key in an obscured field, and VerifyProperties compares a
 * fresh key with the stored one. VerifyAction wraps a change so the state is checked before it and
 * locked again after it. The class also offers binary-serialized deep copies, shallow clones and
 * MD5 hex hashing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class MFData 
{
	private static readonly object locker = new object ();

	[JsonFx.Json.JsonIgnore]
	public bool isVerifying = false;
	public ObscuredString lk = string.Empty;

	/// <summary>
	/// Round-trips the object through BinaryFormatter, so every field of the runtime type must be
	/// serializable or Serialize throws.
	/// </summary>
	public MFData DeepCopy() {
		using(MemoryStream stream = new MemoryStream())
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(stream, this);
			stream.Position = 0;
			return (MFData)formatter.Deserialize(stream);
		}
	}
	public virtual MFData Clone() {
		return (MFData)MemberwiseClone();
	}
	private static byte[] ObjectToByteArray(Object objectToSerialize)
	{
		MemoryStream fs = new MemoryStream ();
		BinaryFormatter formatter = new BinaryFormatter();
		try
		{
			lock (locker)
			{
				formatter.Serialize(fs, objectToSerialize);
			}
			return fs.ToArray();
		}
		catch (SerializationException e)
		{
			Console.WriteLine("Error occurred during serialization. Message: " + e.Message);
			return null;
		}
		finally
		{
			fs.Close();
		}
	}
	/// <summary>
	/// Returns the 16-byte MD5 digest as 32 uppercase hex characters. A null array is logged and
	/// yields null.
	/// </summary>
	public string ComputeHash(byte[] objectAsBytes){
		MD5 md5 = new MD5CryptoServiceProvider ();
		try
		{
			byte[] result = md5.ComputeHash(objectAsBytes);
			
			// 해시 생성 문자열
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			for (int i = 0; i < result.Length; i++)
			{
				sb.Append(result[i].ToString("X2"));
			}   
			return sb.ToString();
		}
		catch (ArgumentNullException ae)    //예외처리
		{
			UnityEngine.Debug.Log("Erro Hash has not been generated.:"+ae.ToString());
			return null;
		}
	}

	public virtual string GenerateKey(){
		return string.Empty;
	}

	public void LockProperties(){
		lk = GenerateKey();
	}
	// 데이터를 사용하기 전에 불법으로 변경되었는지 확을 한다.
	public bool VerifyProperties(){
		// An object that was never locked fails here. So does one locked while GenerateKey
		// returned empty, as it does in this base class.
		if (lk.Length == 0) return false;

		string classString = GenerateKey ();

		if ((ObscuredString)classString!=lk) {
			return false;
		}
		return true;
	}

	// 액션이 무한루프가 되는 것을 방지해 준다.
	public bool VerifyAction(System.Action action){
		bool isOk = true;
		if (isVerifying == false) {
			isVerifying = true;
			isOk = VerifyProperties ();
			// The action runs even when verification failed. Only a passing check locks again, so
			// the changed state becomes the stored key and a failed object keeps failing. Nested
			// calls see isVerifying already set and just run the action.
			action ();
			if( isOk == true){
				LockProperties ();
			}
			else{
				if(GameManager.isDebug){
					StackTrace stackTrace = new StackTrace();
					GameManager.DebugLog("VerifyAction Fail:"+stackTrace);
				}
			}
			isVerifying = false;
		} else {
			action ();
		}
		return isOk;
	}
}
