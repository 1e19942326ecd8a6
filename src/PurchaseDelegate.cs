/*
 * Queues store purchase transactions and reports each one to the server, one at a time, with a
 * limited number of retries. All state is static and shared by every instance. The flow is:
 * PurchaseSucceeded collects transaction ids, ExecTransactionCommit moves them into the commit
 * queue, and SendCommit sends the head id to the parent object as a FinishPurchase message. The
 * parent answers through SetPurchaseStatus. Update reacts to End or Error while a send is pending.
 * SetParent must be called before any commit is sent.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ストア課金の受け口(AppInit のオブジェクトに付く)。
/// ストアプラグインから購入済みの取引IDを SendMessage("PurchaseSucceeded", id) で受け取り、
/// ExecTransactionCommit で親(DataAccessor)の FinishPurchase へ1件ずつ送ってサーバーに反映する。
/// DataAccessor は結果を SetPurchaseStatus(End / Error) で返す。
/// </summary>
public class PurchaseDelegate : MonoBehaviour
{
	public enum ePurchaseStatus
	{
		Browsing,		// 取引なし(ショップ閲覧中)
		Download,		// ストアから購入済みの取引が届いた
		End,			// 1件のサーバー反映が完了(DataAccessor が設定)
		Error,			// 1件のサーバー反映が失敗(DataAccessor が設定)
		RetryFailed,	// 反映に失敗し再送中
		Success,		// 全件反映完了
		ErrorEnd,		// 再送しても反映できず終了
	}

	/// <summary>
	/// Each transaction gets at most this many sends in total, because the counter is reset after
	/// every success.
	/// </summary>
	const int RETRY_MAX = 3;

	static ePurchaseStatus _status = ePurchaseStatus.Browsing;
	static GameObject _parent = null;
	static bool _downloadComplete = false;
	static List<string> _transactions = new List<string>();	// 届いたが未送信の取引
	static List<string> _commiting = new List<string>();		// サーバー反映中の取引(先頭が送信中)
	/// <summary>
	/// True from SendCommit until Update sees End or Error. Update ignores every other status while
	/// it is set.
	/// </summary>
	static bool _sending = false;
	static int _retryCount = 0;

	public static void SetParent( GameObject parent )
	{
		_parent = parent;
	}

	public static ePurchaseStatus GetPurchaseStatus()
	{
		return _status;
	}

	public static void SetPurchaseStatus( ePurchaseStatus status )
	{
		_status = status;
	}

	/// <summary>
	/// 商品情報の取得。このストアプラグインには商品問い合わせが無いので、
	/// サーバーの商品リスト(/shop/purchase)をそのまま使い、すぐ完了になる。
	/// </summary>
	public static void DownloadProducts( string[] productIds )
	{
		_downloadComplete = true;
		// Status goes back to Browsing only when no transaction is waiting or being committed.
		// Otherwise the pending status is kept.
		if( _transactions.Count == 0 && _commiting.Count == 0 ) {
			_status = ePurchaseStatus.Browsing;
		}
	}

	public static bool IsDownloadComplete()
	{
		return _downloadComplete;
	}

	/// <summary>
	/// 届いている取引をサーバーへ送り始める
	/// </summary>
	public static void ExecTransactionCommit()
	{
		_commiting.AddRange( _transactions );
		_transactions.Clear();
		// The counter is reset here even if a send is already in flight. In that case the new ids
		// are only appended behind the current head.
		_retryCount = 0;
		if( !_sending && _commiting.Count > 0 ) {
			SendCommit();
		}
	}

	public static int GetCommitingNum()
	{
		return _commiting.Count;
	}

	static void SendCommit()
	{
		_sending = true;
		// The head of _commiting stays in the list until End is seen, so a retry resends the same
		// id.
		_parent.SendMessage( "FinishPurchase", _commiting[0] );
	}

	// ストアプラグインからの通知: 購入済み(未完了)の取引
	void PurchaseSucceeded( string transactionId )
	{
		// Ids already queued or being committed are ignored, so the same transaction reported
		// twice is sent only once.
		if( _transactions.Contains( transactionId ) || _commiting.Contains( transactionId ) ) {
			return;
		}
		_transactions.Add( transactionId );
		_status = ePurchaseStatus.Download;
	}

	void Update()
	{
		if( !_sending ) {
			return;
		}

		if( _status == ePurchaseStatus.End ) {
			// 1件完了(ストア側の完了通知は DataAccessor が済ませている)
			_sending = false;
			_commiting.RemoveAt( 0 );
			_retryCount = 0;
			if( _commiting.Count > 0 ) {
				SendCommit();
			} else {
				_status = ePurchaseStatus.Success;
			}
		} else if( _status == ePurchaseStatus.Error ) {
			_sending = false;
			// With RETRY_MAX 3, the first and second errors resend (counter 1 and 2), and the
			// third error (counter 3) gives up. Status becomes RetryFailed before resending so the
			// next frame does not read the old Error again.
			if( ++_retryCount < RETRY_MAX ) {
				_status = ePurchaseStatus.RetryFailed;
				SendCommit();
			} else {
				// 取引はストアに残る。次の ExecTransactionCommit(マップ遷移時など)で再送する
				_transactions.AddRange( _commiting );
				_commiting.Clear();
				_status = ePurchaseStatus.ErrorEnd;
			}
		}
	}
}
