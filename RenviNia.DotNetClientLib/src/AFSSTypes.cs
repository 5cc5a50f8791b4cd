/*
 * Managed mirrors of the native client's result codes, finger numbers, events and data records,
 * plus list types that NativeConverter turns into native arrays and back. Enum values are cast
 * straight to and from the native unsigned numbers, so they must keep the native numbering.
 */
using System.Collections.Generic;

namespace RenviNia.DotNetClientLib {
	/// <summary>
	/// The native client's results, with the same values. 0 is success.
	/// </summary>
	public enum AT_RESULT {
		AT_SUCCESS = 0,
		AT_INVALID_PARAMETER = 1,
		AT_TIMEOUT = 2,
		AT_NO_MATCH = 3,
		AT_NOT_FOUND = 4,
		AT_BAD_PASSPHRASE = 5,
		AT_INSUFFICIENT_SPACE = 6,
		AT_SENSOR_NOT_FOUND = 7,
	}

	/// <summary>
	/// Signature of the event callback given to Startup; like the requests, it answers with an
	/// AT_RESULT.
	/// </summary>
	public delegate AT_RESULT NotifyCallbackDelegate(IAFSSClient client, object clientData, AFSSEvent afssEvent);

	public static class Constants {
		public const uint STARTUP_FLAG_AUTO_SESSION_SWITCH = 1;
		public const int DEFAULT_PRIORITY = 0;
	}

	/// <summary>
	/// Cast to uint for the native calls; a native number outside 1 to 10 comes back as an unnamed
	/// eFingerIndex value, since enum casts are not checked.
	/// </summary>
	public enum eFingerIndex {
		RightThumb = 1,
		RightIndex = 2,
		RightMiddle = 3,
		RightRing = 4,
		RightLittle = 5,
		LeftThumb = 6,
		LeftIndex = 7,
		LeftMiddle = 8,
		LeftRing = 9,
		LeftLittle = 10,
	}

	public enum ImageType {
		ImageType_DIB = 0,
	}

	public enum eEventType {
		FingerRead = 1,
	}

	/// <summary>
	/// Has no members of its own; every data class here derives from it.
	/// </summary>
	public abstract class AFSSUserObjectBase {
	}

	public class AFSSEvent : AFSSUserObjectBase {
		public eEventType EventType { get; set; }
	}

	public class AFSSUserInfo : AFSSUserObjectBase {
		public byte[] UserID { get; set; }
		public eFingerIndex Finger { get; set; }
	}

	public class AFSSPayload : AFSSUserObjectBase {
		/// <summary>
		/// A byte, so client IDs range from 0 to 255.
		/// </summary>
		public byte ClientID { get; set; }
		public byte[] Data { get; set; }
	}

	public class AFSSTemplate : AFSSUserObjectBase {
		public byte[] UserID { get; set; }
		public eFingerIndex Finger { get; set; }
		public byte[] Data { get; set; }
	}

	public class AFSSSensorImage : AFSSUserObjectBase {
		public ImageType Type { get; set; }
		public byte[] Data { get; set; }
	}

	public class AFSSBiometricConfiguration : AFSSUserObjectBase {
		public uint SecurityLevel { get; set; }
	}

	/// <summary>
	/// Deriving from List&lt;T&gt; lets callers build these lists with collection initializers, as
	/// the example does.
	/// </summary>
	public class AFSSPayloadList : List<AFSSPayload> {
	}

	public class AFSSTemplateList : List<AFSSTemplate> {
	}

	/// <summary>
	/// Sensor serial numbers.
	/// </summary>
	public class AFSSSensorList : List<string> {
	}

	public class AFSSFingerIndexList : List<eFingerIndex> {
	}
}
