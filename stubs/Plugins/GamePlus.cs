// Stand-in for the platform's sign-in/payment SDK "GamePlus" (not the SDK): answers at once through the callback with the JSON the game parses.
using System;

public static class GamePlus {
	const string UserId = "20000001";
	const string Ticket = "ticket20000001";
	static int _paid;

	public static void Init(string gameId) {}
	public static void SetGameArea(string areaId) {}

	public static void Login(bool a, bool b, Action<string> callback) {
		callback("{\"code\":0,\"msg\":\"ok\",\"data\":{\"userid\":\"" + UserId + "\",\"ticket\":\"" + Ticket + "\"}}");
	}

	public static void Logout(Action<string> callback) {
		callback("{\"code\":0,\"msg\":\"ok\"}");
	}

	public static void GetTicket(string appId, string areaId, Action<string> callback) {
		callback("{\"code\":0,\"msg\":\"ok\",\"data\":{\"ticket\":\"" + Ticket + "\"}}");
	}

	// Billing: unpaid (cancelled) unless a test queued a paid answer with QueuePaid.
	public static void Pay(string orderId, string areaId, string productId, string extend, Action<string> callback) {
		if (_paid > 0) {
			_paid--;
			callback("{\"code\":0,\"msg\":\"ok\"}");
		} else {
			callback("{\"code\":-1,\"msg\":\"cancelled\"}");
		}
	}

	// For tests only: the next Pay answers paid.
	public static void QueuePaid() { _paid++; }
}
