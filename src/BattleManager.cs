/*
 * Exposes the BattleManager's small public surface: the static accessor, the continue counter,
 * pause and speed control through Time.timeScale, and the time queries the battle steps read.
 */
using UnityEngine;
using chUtils;


public partial class BattleManager : MonoBehaviour
{
    public GameObject _CharaPrefab;

    #region パブリック関数

    public void IncContinueCount()
    {
        // Called from UpdateResultLose on each continue.
        _nNumTry++;
    }

    public int GetContinueCount()
    {
        return _nNumTry;
    }

    /// <summary>
    /// このゲームのBattleManager参照を取得
    /// </summary>
    public static BattleManager Get()
    {
        // Null until the first BattleManager runs Awake.
        return _instance;
    }

    /// <summary>
    /// ゲームをポーズ
    /// </summary>
    public void PauseGame(bool pause)
    {
        // Pausing sets the time scale to 0. Resuming restores _gameSpeed, so any speed set during
        // the pause takes effect here.
        if (pause)
        {
            Time.timeScale = 0.0f;
        }
        else{
            Time.timeScale = _gameSpeed;
        }
        
        _isGamePaused = pause;
    }

    /// <summary>
    /// ゲームがポーズされているかどうか
    /// </summary>
    public bool IsPause()
    {
        return _isGamePaused;
    }

    public void SetBattleSpeed(float val)
    {
        // The speed is stored even while paused, and PauseGame(false) applies it later.
        _gameSpeed = val;
        if (!_isGamePaused)
        {
            Time.timeScale = _gameSpeed;
        }
    }

    /// <summary>
    /// バトル速度を返す
    /// </summary>
    public float GetBattleSpeed()
    {
        return _gameSpeed;
    }

    // バトル開始からの経過時間を取得
    public float GetBattleTime() { return _battleTime; }

    // 制限時間切れか
    public bool IsTimeUp()
    {
        // Only raid battles can time out, and a limit of exactly 0 already counts as up.
        return (_DataManager_battle.getBattleMode() == BattleMode.RaidBoss &&
                _limitTime <= 0.0f);
    }

    // 1フレームの経過時間を取得
    public static float GetDeltaTime() {
        // fixedDeltaTime is the constant step length that FixedUpdate runs at, so every timer in
        // the battle advances by the same amount per step.
        return UnityEngine.Time.fixedDeltaTime;
    }

    #endregion
}
