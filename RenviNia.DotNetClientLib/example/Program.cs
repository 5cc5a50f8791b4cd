/*
 * Runs the client end to end against the simulated sensor. It starts a client whose callback
 * prints each event, enrolls two users on one finger each with one payload, then authenticates
 * them in reverse order and prints the user ID, finger and payload each authentication returns. It
 * exits with 0 when both authentications succeed and with 1 at the first that does not.
 */
using System;
using System.Text;
using RenviNia.AFSSClientLib;

namespace RenviNia.DotNetClientLib.Example {
	/// <summary>
	/// Starts a client, enrolls two users' fingers with payloads on the simulated sensor, then
	/// authenticates each and prints what comes back.
	/// </summary>
	static class Program {
		static int Main() {
			// The using block disposes the client, which shuts down and releases the native
			// client, also on the early return with 1.
			using (IAFSSClient client = new IAFSSClient()) {
				client.Startup((sender, clientData, afssEvent) => {
					Console.WriteLine("event: {0} ({1})", afssEvent.EventType, clientData);
					return AT_RESULT.AT_SUCCESS;
				}, "example");

				Enroll(client, "alice", eFingerIndex.RightIndex, "alice's secret");
				Enroll(client, "bob", eFingerIndex.LeftThumb, "bob's secret");

				foreach (string name in new[] { "bob", "alice" }) {
					AFSSPayload payload;
					AFSSUserInfo userInfo;
					// Each request comes right after that user's print is presented to the
					// simulated sensor.
					SimulatedSensor.PresentFinger(Print(name));
					AT_RESULT result = client.ReqPayloadFromAuthentication(out payload, out userInfo);
					Console.WriteLine("authentication: {0}", result);
					if (result != AT_RESULT.AT_SUCCESS) { return 1; }
					// For bob, the values given at enrollment would print finger LeftThumb,
					// payload 1 and bob's secret.
					Console.WriteLine("user {0}, finger {1}, payload {2}: {3}", Encoding.UTF8.GetString(userInfo.UserID), userInfo.Finger, payload.ClientID, Encoding.UTF8.GetString(payload.Data));
				}
			}
			return 0;
		}

		static void Enroll(IAFSSClient client, string name, eFingerIndex finger, string secret) {
			// One payload under client ID 1 carrying the secret's UTF-8 bytes; the user ID is the
			// name's UTF-8 bytes.
			AFSSPayloadList payloadList = new AFSSPayloadList { new AFSSPayload { ClientID = 1, Data = Encoding.UTF8.GetBytes(secret) } };
			SimulatedSensor.PresentFinger(Print(name));
			Console.WriteLine("enroll {0}: {1}", name, client.ReqFingerEnrollment(finger, Encoding.UTF8.GetBytes(name), payloadList));
		}

		/// <summary>
		/// A made-up print for each user.
		/// </summary>
		static byte[] Print(string name) {
			return Encoding.UTF8.GetBytes("print of " + name);
		}
	}
}
