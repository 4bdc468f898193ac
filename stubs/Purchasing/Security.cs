// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security), written from the game's calls.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() { }
		public IAPSecurityException(string message) : base(message) { }
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	/// <summary>No store key is held here, so no receipt validates: Validate throws, except for the receipt of a purchase
	/// that a test's own call paid (<see cref="UnityPurchasing.TestPaysNextPurchase"/>).</summary>
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			if (UnityPurchasing.TestPaidReceipts.TryGetValue(unityIAPReceipt ?? "", out var r)) return new IPurchaseReceipt[] { r };
			throw new IAPSecurityException("The receipt cannot be validated: no store key is held.");
		}
	}

	sealed class TestReceipt : IPurchaseReceipt
	{
		public string productID { get; set; }
		public DateTime purchaseDate { get; set; }
		public string transactionID { get; set; }
	}

	/// <summary>The obfuscated Google Play key: none is held.</summary>
	public class GooglePlayTangle
	{
		public static byte[] Data() => new byte[0];
	}

	/// <summary>The obfuscated Apple root certificate: none is held.</summary>
	public class AppleTangle
	{
		public static byte[] Data() => new byte[0];
	}
}
