/*
 * Converts between the managed request types and the native client's types in both directions, one
 * method per shape, on the way into each IAFSSClient request and for its out values on the way
 * back. Each converter maps null to null. Lists are converted element by element through LINQ, and
 * enums are cast to and from uint.
 */
using System.Linq;

namespace RenviNia.DotNetClientLib {
	/// <summary>
	/// Conversions between this library's objects and the native client's. Null converts to null.
	/// </summary>
	internal static class NativeConverter {
		/// <summary>
		/// Null for an event type this library does not know.
		/// </summary>
		internal static unsafe AFSSEvent ConvertEvent(AFSSClientLib.AFSSEvent *sourceEvent) {
			// The event is read through the pointer, so the pointer must point to a live native
			// event.
			switch (sourceEvent->EventType) {
				case AFSSClientLib.AFSSEvent.EVENT_FINGER_READ:
					return new AFSSEvent { EventType = eEventType.FingerRead };
				default:
					return null;
			}
		}

		internal static AFSSUserInfo ConvertUserInfo(AFSSClientLib.AFSSUserInfo userInfo) {
			// The finger number is cast without a check, so a native 0 becomes an eFingerIndex
			// with no name.
			return userInfo == null ? null : new AFSSUserInfo { UserID = userInfo.UserID, Finger = (eFingerIndex)userInfo.Finger };
		}

		internal static AFSSClientLib.AFSSUserInfo ConvertUserInfo(AFSSUserInfo userInfo) {
			return userInfo == null ? null : new AFSSClientLib.AFSSUserInfo { UserID = userInfo.UserID, Finger = (uint)userInfo.Finger };
		}

		internal static AFSSPayload ConvertPayload(AFSSClientLib.AFSSPayload payload) {
			return payload == null ? null : new AFSSPayload { ClientID = payload.ClientID, Data = payload.Data };
		}

		internal static AFSSPayloadList ConvertPayloadList(AFSSClientLib.AFSSPayload[] payloadList) {
			if (payloadList == null) { return null; }
			AFSSPayloadList result = new AFSSPayloadList();
			// Null elements stay as null entries, so the list has as many items as the array.
			result.AddRange(payloadList.Select(ConvertPayload));
			return result;
		}

		internal static AFSSClientLib.AFSSPayload[] ConvertPayloadList(AFSSPayloadList payloadList) {
			// A null element here throws NullReferenceException, while a null list gives null.
			return payloadList == null ? null : payloadList.Select(p => new AFSSClientLib.AFSSPayload { ClientID = p.ClientID, Data = p.Data }).ToArray();
		}

		internal static AFSSTemplate ConvertTemplate(AFSSClientLib.AFSSTemplate template) {
			return template == null ? null : new AFSSTemplate { UserID = template.UserID, Finger = (eFingerIndex)template.Finger, Data = template.Data };
		}

		internal static AFSSTemplateList ConvertTemplateList(AFSSClientLib.AFSSTemplate[] templateList) {
			if (templateList == null) { return null; }
			AFSSTemplateList result = new AFSSTemplateList();
			// As with payloads, null elements are kept as null entries, one per array element.
			result.AddRange(templateList.Select(ConvertTemplate));
			return result;
		}

		internal static AFSSClientLib.AFSSTemplate[] ConvertTemplateList(AFSSTemplateList templateList) {
			return templateList == null ? null : templateList.Select(t => new AFSSClientLib.AFSSTemplate { UserID = t.UserID, Finger = (uint)t.Finger, Data = t.Data }).ToArray();
		}

		internal static string[] ConvertSensorList(AFSSSensorList sensorList) {
			// ToArray copies the serial numbers into a new array, so later changes to the list do
			// not reach the native call.
			return sensorList == null ? null : sensorList.ToArray();
		}

		internal static uint[] ConvertFingerIndexList(AFSSFingerIndexList fingerIndexList) {
			// For example, LeftThumb becomes 6 and RightIndex becomes 2.
			return fingerIndexList == null ? null : fingerIndexList.Select(f => (uint)f).ToArray();
		}
	}
}
