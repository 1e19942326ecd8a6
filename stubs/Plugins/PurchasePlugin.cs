// Stand-in for the store's in-app billing plugin (not the store): nothing is ever bought; only a test's QueuePurchase sets a paid purchase.
using System.Collections.Generic;
using UnityEngine;

public static class PurchasePlugin {
	static string _receiver;
	static readonly List<string[]> _pending = new List<string[]>();	// { transactionId, receipt, signature }

	// The store reports each unfinished purchase to this object: SendMessage("PurchaseSucceeded", transactionId).
	public static void Install(string gameObjectName) {
		_receiver = gameObjectName;
		foreach (string[] p in _pending.ToArray()) Notify(p[0]);
	}

	public static int GetPurchaseItemNum() { return _pending.Count; }
	public static string GetReceipt(string id) { string[] p = Find(id); return p == null ? null : p[1]; }
	public static string GetSignature(string id) { string[] p = Find(id); return p == null ? null : p[2]; }
	public static void FinishTransaction(string transactionId) { _pending.RemoveAll(p => p[0] == transactionId); }

	// For tests only: one paid purchase, unfinished until FinishTransaction.
	public static void QueuePurchase(string transactionId, string receipt, string signature) {
		_pending.Add(new string[] { transactionId, receipt, signature });
		Notify(transactionId);
	}

	static string[] Find(string id) { return _pending.Find(p => p[0] == id); }

	static void Notify(string transactionId) {
		GameObject go = _receiver == null ? null : GameObject.Find(_receiver);
		if (go != null) go.SendMessage("PurchaseSucceeded", transactionId, SendMessageOptions.DontRequireReceiver);
	}
}
