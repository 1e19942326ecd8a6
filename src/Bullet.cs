/*
 * Runs a projectile fired by a character. Initialize places it at the shooter and attaches its
 * effect. For non-skill shots it folds in the shooter's bullet abilities, then plays a launch
 * sound and schedules removal after five seconds. Each FixedUpdate moves it on the battle clock
 * and asks UpdateTargetList for opposing characters in reach, nearest first. With MULTIHIT it
 * damages each candidate, records them so they are not hit again, and flies on. Otherwise it hits
 * the nearest one, lets its particles fade on their own and destroys itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using chUtils;

public class Bullet : MonoBehaviour 
{
    public bool isArrow
    {
        get
        {
            return _bArrow;
        }
        set
        {
            _bArrow = value;
        }
    }

    /// <summary>
    /// Side of the shooter; UpdateTargetList skips every character whose _type equals it.
    /// </summary>
    eCharaType _myType;                                     // 誰の弾？
    Transform _myTransform;                                 // 自分のトランスフォーム
    GameObject _myEffect;                                   // エフェクト
    Vector2 _velocity;                                      // 移動ベクトル
    float _radius;                                          // 自分の当たり判定サイズ
    int _damage;                                            // ダメージ
    /// <summary>
    /// Multiplier applied to _damage after each MULTIHIT hit: with 0.8, damage 100 becomes 80, then
    /// (int)(80*0.8)=64. It stays 1.0 unless a bullet ability sets it.
    /// </summary>
    float _decRate;                                         // 貫通時の減衰率
    int _attackFlag;                                        // 当たった時の処理
    CharaBehavior _parentChara;                             // 親 
    /// <summary>
    /// Characters already damaged by this bullet. Only the MULTIHIT path adds to it, and
    /// UpdateTargetList skips its members, so a piercing bullet hits each character at most once.
    /// </summary>
    List<CharaBehavior> _hitList = new List<CharaBehavior>();    // 当たったキャラクターリスト
    /// <summary>
    /// Reused every frame: UpdateTargetList clears and refills this same instance and returns it,
    /// so its contents are valid only until the next call.
    /// </summary>
    List<Pair<CharaBehavior, float>> _targetList = new List<Pair<CharaBehavior, float>>( 10 );     // 当たり候補のキャラクターリスト
    eDamageType _dmgType;                                   // ダメージタイプ
    bool _bArrow;                                           // 矢ならtrue

    void Awake()
    {
        _myTransform = this.transform;
    }

    /// <summary>
    /// 初期設定
    /// </summary>
    /// <param name="effectObj"></param>
    /// <param name="parent"></param>
    /// <param name="mytype"></param>
    /// <param name="vel"></param>
    /// <param name="damage"></param>
    /// <param name="attackflag"></param>
    public void Initialize( GameObject effectObj, CharaBehavior parent, eCharaType mytype, Vector2 vel, int damage, int attackflag, eDamageType dmgtype )
    {
        _myTransform.position = parent._transform.position;
        _myEffect = effectObj;
        _myEffect.transform.parent = _myTransform;
        // The effect is parented to the bullet so it moves with it, at the offset given by
        // GroundManager.
        _myEffect.transform.localPosition = GroundManager.GetOffsetEffect();
        _parentChara = parent;
        _myType = mytype;
        _velocity = vel;
        _radius = 0.1f;
        _damage = damage;
        _decRate = 1.0f;
        _attackFlag = attackflag;
        _dmgType = dmgtype;
        // Turns the effect 180 degrees about Y when the bullet travels toward +x; zero or negative
        // x leaves it unrotated.
        if (vel.x > 0)
        {
            _myEffect.transform.Rotate(new Vector3(0, 180, 0));
        }


        // スキルの貫通を確認
        if (_dmgType != eDamageType.Skill)
        {
            // The flags of all the shooter's bullet abilities are ORed together, and the ability
            // with the smallest param0 supplies the decay rate. With param0 values 0.9 and 0.7,
            // _decRate becomes 0.7; on a tie the earlier one is kept.
            List<skillParameter> skillList = _parentChara._param.GetAbilityList(ABILITY_TYPE.Bullet);
            skillParameter skillBullet = null;
            int attackFlag = 0;
            skillList.ForEach((skillParameter sk) =>
            {
                attackFlag |= (int)sk.flag;
                if (skillBullet == null || skillBullet.param0 > sk.param0)
                {
                    skillBullet = sk;
                }
            });

            // Only when at least one ability was chosen are its flags merged and the decay rate
            // replaced; with none, the original flags and 1.0 stay.
            if (skillBullet != null)
            {
                _attackFlag |= attackFlag;
                _decRate = skillBullet.param0;
            }
        }

        // Every bullet carries ISBULLET, whatever flags the caller passed.
        _attackFlag = Constants.AddAttackFlag(_attackFlag, ATTACK_FLAG.ISBULLET);


        // 効果音再生
        string _soundName;

        // The sound depends on the shooter's side and on ISMAGIC, after the ability flags have
        // been merged, giving four combinations.
        if (_myType == eCharaType.LEFT)
        {
            if (Constants.GetAttackFlag(_attackFlag, ATTACK_FLAG.ISMAGIC))
            {
                _soundName = "SE_MAGIC_SHOT_01";
            }
            else
            {
                _soundName = "SE_ARROW_SHOT_01";
            }
        }
        else
        {
            if (Constants.GetAttackFlag(_attackFlag, ATTACK_FLAG.ISMAGIC))
            {
                _soundName = "SE_MAGIC_SHOT_02";
            }
            else
            {
                _soundName = "SE_ARROW_SHOT_02";
            }
        }

        SoundManager.GetSePlayer().PlaySE(_soundName, _myTransform.position, 1.0f, false);


        // Upper bound on lifetime: a bullet that hits nothing is removed after five seconds.
        Destroy(gameObject, 5);
    }
    
    void FixedUpdate()
    {
        // Uses the battle manager's delta time rather than Unity's, so the speed follows the
        // battle clock.
        float dt = BattleManager.GetDeltaTime();
        _myTransform.Translate(_velocity.x * dt, _velocity.y * dt, 0 );

        // _parentChara is nulled after a single-target hit, so this guard also stops any further
        // hits before the destroy takes effect.
        if( _parentChara != null )
        {
            List<Pair<CharaBehavior, float>> _tempTargetList = UpdateTargetList();
            if (Constants.GetAttackFlag(_attackFlag, ATTACK_FLAG.MULTIHIT))
            {
                // Candidates arrive sorted by distance, so the nearest takes the highest damage
                // and the reduction compounds along the list and across frames.
                _tempTargetList.ForEach((Pair<CharaBehavior, float> element) =>
                {
                    _parentChara.Attack(_dmgType, element.Chara, _damage, 0, _attackFlag);
                    _hitList.Add(element.Chara);
                    _damage = (int)(_damage * _decRate);
                });
            }
            else if (_tempTargetList.Count > 0)
            {
                _parentChara.Attack(_dmgType, _tempTargetList[0].Chara, _damage, 0, _attackFlag);
                // Cleared so the guard above skips all hit processing from now on.
                _parentChara = null;

                // エフェクトにおパーティクル停止命令を送ります
                float particleMaxLifeTime = 0;
                // Stops emission on every particle system under the effect and keeps the longest
                // start lifetime. The detached effect is then destroyed only once particles
                // already emitted have had time to die out.
                var ps = _myEffect.GetComponentsInChildren<ParticleSystem>();
                foreach (var p in ps)
                {
                    p.enableEmission = false;
                    particleMaxLifeTime = Mathf.Max(particleMaxLifeTime, p.startLifetime);
                }

                // 親から切り離してゆっくり消えます
                _myEffect.transform.parent = null;
                Destroy(_myEffect, particleMaxLifeTime);

                // 自分は即消えます
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// 当たり判定
    /// </summary>
    /// <returns></returns>
    List<Pair<CharaBehavior, float>> UpdateTargetList()
    {
        // Scans every character and keeps the opposing, active, non-dead, in-bounds, not-yet-hit
        // ones that overlap the bullet. Hidden characters are skipped unless this is skill damage.
        // Along the way it flags characters in the bullet's path.
        _targetList.Clear();
        List<CharaBehavior>list = BattleManager.Get().GetAllCharaList();
        list.ForEach( ( CharaBehavior chr ) =>
        {
            // 同陣営なら無視            
            if (chr._type == this._myType) 
                return;

            // 非アクティブ、死亡中なら無視
            if (!chr._isActive || chr.GetState() == eCharaState.Dead)
                return;

            Transform tran = chr._transform;
            if( !GroundManager.isInboundX(tran.position) )
                return;

            // 貫通弾は1度ヒットしたらヒットしない
            if (_hitList.Contains(chr))
            {
                return;
            }

            // 見えてなければ処理しない、ただしスキルは別
            if (!chr._isVisible && _dmgType != eDamageType.Skill)
            {
                return;
            }

            // Collision radius is the bullet's fixed 0.1 plus the target's body radius.
            float limit = this._radius + chr._param.bodyRadius;

            // Signed offsets from the bullet to the target on x and z.
            float actualDist = tran.position.x - _myTransform.position.x;
            float zmove = tran.position.z - _myTransform.position.z;


            // 弾の前方、矩形で判定
            if (limit * limit >= zmove * zmove )
            {   
                // A character within the z band and ahead of the bullet in its travel direction is
                // told a bullet is coming. This runs before the jump check, so jumping characters
                // are still notified.
                if (((_velocity.x >= 0) && (actualDist >= 0)) || ((_velocity.x < 0) && (actualDist < 0)))
                {
                    // 弾丸が通りそうなら可視可能通知もしておく
                    chr._bNearBullet = true;
                    float actualDis = Mathf.Abs(actualDist);
                    // Keeps only the smallest distance seen, so among several bullets the closest
                    // one wins.
                    if (chr._fNearBulletLen > actualDis)
                    {
                        chr._fNearBulletLen = actualDis;
                    }
                }
            }

            // ジャンプ中は無視
            if (chr.isJump() && chr.JumpHeight > 0.2f )
            {
                return;
            }

            Vector2 vec = new Vector2(actualDist, zmove);
            // Quick reject on signed components: only positive offsets beyond the limit are
            // dropped here, and the distance test below handles the rest.
            if (vec.x > limit || vec.y > limit)
            {
                return;
            }
            
            float dist = vec.magnitude;

            // Circle test on the x/z plane: with limit 0.5, offset (0.3, 0.3) gives about 0.42 and
            // is kept, while (0.4, 0.4) gives about 0.57 and is dropped.
            if (dist < limit)
            {
                _targetList.Add(new Pair<CharaBehavior,float>(chr, dist));
            }
        });

        // 距離で昇順ソート
        _targetList.Sort(new CompareFindList());

        return _targetList;
    }
}
