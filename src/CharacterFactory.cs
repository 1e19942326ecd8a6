/*
 * Builds battle characters from table data in two stages. First, the Load methods queue
 * asset-bundle requests (or download-only requests) for a character's body, weapons, voice and
 * motion clips, and return the bundle paths they asked for. Later, the Create methods read those
 * objects back through AssetBundleManager.GetObject, then instantiate and assemble them.
 * CreateCharacterByParam runs the whole assembly: it spawns the battle prefab, calls
 * CreateCharacter for body and weapons, rebuilds materials, and attaches motion-event, material
 * and collider components before initializing CharaBehavior. Motion clip names are built by the
 * same rules on both sides, so the Create side looks up exactly the clips the Load side requested.
 * CheckValidate repairs character parameters in place and reports whether anything was wrong.
 */
#define	DISP_DEBUG_LOG
//
// CharacterFactory.cs
// 普通のキャラクターや敵キャラクター作成
//

using UnityEngine;
using System;
using System.Collections.Generic;

///////////////////////////////////////////////////////////////////////////////
//	プレイヤキャラクタや敵キャラクタの管理モジュール。	
///////////////////////////////////////////////////////////////////////////////
public class CharacterFactory : MonoBehaviour
{
  /// <summary>
  /// キャラクタのロード
  /// </summary>
  public static List<string> LoadCharacter( int charaid, int weaponid, bool isCacheable = false, eCharaType motionType = eCharaType.PLAYER, bool isDownloadOnly = false )
  {
    // Collects the folder/name string from every LoadObject call, in request order; when the
    // character id has no table entry the list comes back empty.
    List<string>	dataPathList = new List<string>();
    charaParameter	cp = DataManager.chara.get(charaid);
    if( cp != null )
    {
      // キャラボディ
      dataPathList.Add( LoadObject( typeof(GameObject), "Bundle/Character", cp.model_name, isCacheable, isDownloadOnly ) );

      // ウエポン1
      string weaponPath = LoadWeapon( (weaponid == -1) ? cp.weaponid : weaponid, isCacheable, isDownloadOnly );
      // A weaponid of -1 means the character's own default weapon; LoadWeapon returns null when
      // the weapon table has no entry, so a missing weapon is just left out of the list.
      if( weaponPath != null )
      {
        dataPathList.Add( weaponPath );
      }

      // ウエポン2
      weaponPath = LoadWeapon( cp.weaponid2, isCacheable, isDownloadOnly );
      // The second weapon always comes from the character table; callers have no way to override
      // it.
      if( weaponPath != null )
      {
        dataPathList.Add( weaponPath );
      }

      // ボイス(敵は無し)
      if( cp.is_enemy == false )
      {
        // The character id is padded to five digits, so cid 12 gives VOICE_00012_2; characters
        // with is_enemy set get no voice request.
        string voiceName = string.Format( "VOICE_{0:D5}_2", cp.cid );
        dataPathList.Add( LoadObject( typeof(AudioClip), "Bundle/Voice", voiceName, isCacheable, isDownloadOnly ) );
      }

      // NPCスキルならその情報も読んでおく
      if( cp.skillid[0] == 18 && isDownloadOnly == false )
      {
        // When the first skill id is 18 and this is a real load, the character whose id is in
        // skillparam1 is loaded too, with its default weapon. The paths of that nested load are
        // discarded, so they never appear in this method's return value. Download-only calls skip
        // this step entirely.
        LoadCharacter( (int)cp.skillparam1, -1, isCacheable, motionType, isDownloadOnly );
      }

      // モーション
      CharaMotionList cml = ParameterManager.GetCharaMotionList( cp.motionid );
      // Folder and prefix depend on the side: a player with bone type B reads Bundle/Motion/B_r
      // with prefix r_, any other type reads Bundle/Motion/B_l with prefix l_. CreateCharacter
      // builds the same names, so the two must change together.
      string motionPath = "Bundle/Motion/" + cml._boneType + ((motionType == eCharaType.PLAYER) ? "_r" : "_l");
      string perfix = ((motionType == eCharaType.PLAYER) ? "r_" : "l_");
      // Sixteen clips are requested in the same order in which CreateCharacter registers them
      // under eCharaState names. The last one uses the character's own special motion name rather
      // than an entry of the motion list.
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._wait, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._waitWarn, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._walk, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._walkWarn, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._atk, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._atk2, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._shot, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._shot2, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._guard, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._stun, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._collision, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._dmg_s, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._dmg_l, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._death, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cml._win, isCacheable, isDownloadOnly ) );
      dataPathList.Add( LoadObject( typeof(AnimationClip), motionPath, perfix + cp.spmotname, isCacheable, isDownloadOnly ) );

      // ドラゴン
      if( cp.movetype == (int)MOVE_TYPE.BOSS )
      {
        // Boss movers also request one clip for each BOSS_ATK_TYPE value below Max. Each clip name
        // is the side prefix plus the enum name, read from the shared dragon folder rather than
        // the bone-type folder.
        string bossPath = "Bundle/Motion/dragon" + ((motionType == eCharaType.PLAYER) ? "_r" : "_l");
        for( int i = 0; i < (int)BOSS_ATK_TYPE.Max; ++i )
        {
          dataPathList.Add( LoadObject( typeof(AnimationClip), bossPath, perfix + ((BOSS_ATK_TYPE)i).ToString(), isCacheable, isDownloadOnly ) );
        }
      }
    }

    return dataPathList;
  }

  /// <summary>
  /// Looks up the weapon table and requests the model from Bundle/Weapon; returns the requested
  /// path, or null when the id has no entry.
  /// </summary>
  public static string LoadWeapon( int weaponid, bool isCacheable, bool isDownloadOnly )
  {
    weaponParameter wp = DataManager.weapon.get(weaponid);
    if( wp != null )
    {
      return LoadObject( typeof(GameObject), "Bundle/Weapon", wp.model, isCacheable, isDownloadOnly );
    }
    return null;
  }

  /// <summary>
  /// Single point through which these character assets are requested, always at normal priority.
  /// Download-only mode just fetches the bundle and ignores isCacheable; otherwise the asset is
  /// loaded with the given cache flag. The returned string is only folder and name joined by a
  /// slash, e.g. Bundle/Weapon and model W give Bundle/Weapon/W, and says nothing about whether the
  /// request succeeded.
  /// </summary>
  public static string LoadObject( Type fileType, string filePath, string fileName, bool isCacheable, bool isDownloadOnly  )
  {
    if( isDownloadOnly )
    {
      AssetBundleManager.Get().DownloadRequest( fileType, filePath, fileName, AssetBundleManager.ePriority.Normal, false );
    }
    else
    {
      AssetBundleManager.Get().LoadRequest( fileType, filePath, fileName, AssetBundleManager.ePriority.Normal, isCacheable, false );
    }
    return filePath + "/" + fileName;
  }

  /// <summary>
  /// パーティを全てロードする(フレンドはカード画像も取得)
  /// </summary>
  public static void LoadParty()
  {
    DebugUtils.Log( "================Load All Party!!", eDebugLogLevel.Verbose );
    // Holds card indexes already handled, so a card that sits in several party formations is
    // requested only once.
    List<long> idxList = new List<long>();
    for( int i = 0; i < DataManager.user.player.PartyFormMax; ++i )
    {
      long[]	partyarray = DataManager.user.player.GetParty( i );
      
      // Null or empty formations are skipped without touching idxList.
      if( partyarray == null || partyarray.Length == 0 ) continue;

      for( int j = 0; j < partyarray.Length; ++j )
      {
        CardInfo	cinfo = DataManager.user.player.GetCardInfoByIndex( partyarray[j] );
        if( cinfo == null || idxList.Contains( cinfo.idx ) ) continue;
        idxList.Add( cinfo.idx );
        if( cinfo != null )
        {
          // Requests are download-only and cacheable, with the card's own weapon, so the nested
          // NPC-skill load inside LoadCharacter does not run from here.
          LoadCharacter( cinfo.ID, cinfo.weaponid, true, eCharaType.PLAYER, true );
          // Each card also gets three textures, face, whole and icon, named with the card ID
          // padded to five digits and downloaded from three separate folders.
          string textureName = string.Format( "cha_2d_face_{0:D5}", cinfo.ID );
          AssetBundleManager.Get().DownloadRequest( typeof(Texture2D), "Bundle/Trimmed_BustUp", textureName, AssetBundleManager.ePriority.Normal, false );
          textureName = string.Format( "cha_2d_whole_{0:D5}", cinfo.ID );
          AssetBundleManager.Get().DownloadRequest( typeof(Texture2D), "Bundle/Trimmed_Whole", textureName, AssetBundleManager.ePriority.Normal, false );
          textureName = string.Format( "cha_2d_icon_{0:D5}", cinfo.ID );
          AssetBundleManager.Get().DownloadRequest( typeof(Texture2D), "Bundle/Card_Icon", textureName, AssetBundleManager.ePriority.Normal, false );
        }
      }
    }
  }

  /// <summary>
  /// アニメーション切り替え
  /// </summary>
  public static void SetAnimation( Animation anim, string path, string file, string name )
  {
    // Reads a clip that an earlier LoadCharacter call should have loaded; note the argument order
    // is type, file, path. The clip is registered under the given state name, not under its file
    // name.
    AnimationClip	animClip = AssetBundleManager.Get().GetObject( typeof(AnimationClip), file, path ) as AnimationClip;
    if( animClip != null )
    {
      anim.AddClip( animClip, name );
    }
    else
    {
      // A missing clip is logged and the Resources clip Motion/dummy is added under the same state
      // name instead, so later lookups by that name, such as Play(Wait) or the Guard speed change
      // in CreateCharacter, still find a registered state.
      DebugUtils.LogError( "[CharacterFactory] **** WARNING!!! AnimationClip [" + name + "] (path:" + path + ") 未被找到" );
      animClip = Resources.Load("Motion/dummy") as AnimationClip;
      anim.AddClip( animClip, name );
    }
  }
  
  /// <summary>
  /// リソースにあるシェーダの値を情報したのと置き換える
  /// </summary>
  public static void resetMaterialValue( GameObject loadObj )
  {
    // Only the direct children of the object are visited; a renderer on the root itself or on
    // deeper descendants is left as it is.
    Transform skinTrans = loadObj.transform;
    int SKIN_NUM = skinTrans.GetChildCount();

    for( int i = 0; i < SKIN_NUM; ++i )
    {
      Transform child = skinTrans.GetChild(i);
      Renderer cRenderer = child.GetComponent<Renderer>();
      if( cRenderer != null )
      {
        // Reading Renderer.materials gives this renderer its own material instances; each is
        // rebuilt below, and the whole array is assigned back in one step.
        int MAX = cRenderer.materials.Length;
        Material[] newMats = new Material[MAX];
        for( int j = 0; j < MAX; ++j )
        {
          Material oldMat = cRenderer.materials[j];
          // Re-resolves the shader by name from those available to the running build, creates a
          // new material with it and copies the old properties; renderQueue is copied explicitly
          // as well.
          Shader newShader = Shader.Find( oldMat.shader.name );
          Material newMat = new Material( newShader );
          newMat.CopyPropertiesFromMaterial( oldMat );
          newMat.renderQueue = oldMat.renderQueue;
          newMats[j] = newMat;
        }
        cRenderer.materials = newMats;
      }
    }
  }

  /// <summary>
  /// キャラ＆武器モデル生成
  /// </summary>
  public static GameObject[] CreateCharacter( eCharaType type, int charaid, int weaponid )
  {
    // Result layout: [0] is the body instance, [1] the main weapon, [2] the second weapon; a
    // weapon slot is null when its id has no weapon entry.
    GameObject[] list = new GameObject[3];
    
    charaParameter	cp = DataManager.chara.get( charaid );
    DebugUtils.Assert( cp != null, "[CharacterFactory] chara is null:" + charaid );
    
    // The model is fetched by model name with a null path, expecting LoadCharacter to have loaded
    // it; the instance is then scaled uniformly by modelscale.
    GameObject obj = AssetBundleManager.Get().GetObject( typeof(GameObject), cp.model_name, null ) as GameObject;
    DebugUtils.Assert( obj != null, "[CharacterFactory] model is null:" + charaid + ":" + cp.model_name );
    list[0] = Instantiate(obj) as GameObject;
    list[0].transform.localScale = new Vector3( cp.modelscale, cp.modelscale, cp.modelscale );

    // モーション取得
    CharaMotionList cml = ParameterManager.GetCharaMotionList( cp.motionid );
    DebugUtils.Assert( cml != null, "[CharacterFactory] Motion List Not Found -> MotionID:" + cp.motionid + ":" + cp.model_name );

    Animation anim = list[0].animation;
    // AlwaysAnimate keeps the animation running even while the model is off screen.
    anim.cullingType = AnimationCullingType.AlwaysAnimate;
    // Same path and prefix rules as LoadCharacter. Each clip is registered under an eCharaState
    // name, so battle code can play states by name whatever the clip file is called.
    string motionPath = "Bundle/Motion/" + cml._boneType + ((type == eCharaType.PLAYER) ? "_r" : "_l");
    string perfix = ((type == eCharaType.PLAYER) ? "r_" : "l_");
    SetAnimation( anim, motionPath, perfix + cml._wait, eCharaState.Wait.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._waitWarn, eCharaState.WaitWarn.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._walk, eCharaState.Walk.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._walkWarn, eCharaState.WalkWarn.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._atk, eCharaState.Attack.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._atk2, eCharaState.SpAttack.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._shot, eCharaState.Shot.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._shot2, eCharaState.SpShot.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._guard, eCharaState.Guard.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._stun, eCharaState.Stun.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._collision, eCharaState.ColliHit.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._dmg_s, eCharaState.DamageS.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._dmg_l, eCharaState.DamageL.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._death, eCharaState.Dead.ToString() );
    SetAnimation( anim, motionPath, perfix + cml._win, eCharaState.Win.ToString() );
    SetAnimation( anim, motionPath, perfix + cp.spmotname, eCharaState.Skill.ToString() );
    //	ドラゴンのみの特殊モーション
    if( cp.movetype == (int)MOVE_TYPE.BOSS )
    {
      // Boss attack clips keep the bare BOSS_ATK_TYPE name as their state name, without the side
      // prefix.
      string bossPath = "Bundle/Motion/dragon" + ((type == eCharaType.PLAYER) ? "_r" : "_l");
      for( int i = 0; i < (int)BOSS_ATK_TYPE.Max; ++i )
      {
        string name = ((BOSS_ATK_TYPE)i).ToString();
        SetAnimation( anim, bossPath, perfix + name, name );
      }
    }
    // Starts in Wait and makes Guard play at twice normal speed; both states must already have
    // been added above.
    anim.Play( eCharaState.Wait.ToString() );
    anim[eCharaState.Guard.ToString()].speed = 2.0f;
    
    list[1] = CreateWeapon( (weaponid == -1) ? cp.weaponid : weaponid );
    if( list[1] != null )
    { 
      // The main weapon goes to the right-hand weapon bone for players and the left-hand one for
      // everything else, and the second weapon uses the opposite hand. Local position, scale and
      // rotation are reset so the weapon sits exactly on the bone.
      Transform armTrans = list[0].transform.FindChild( type == eCharaType.PLAYER ? "human:root/human:spine/human:r_arm/human:r_weapon_pos" : "human:root/human:spine/human:l_arm/human:l_weapon_pos" );
      Transform weaponTrans = list[1].transform;
      weaponTrans.parent = armTrans;
      weaponTrans.localPosition = Vector3.zero;
      weaponTrans.localScale = Vector3.one;
      weaponTrans.localRotation = Quaternion.identity;
    }
    
    list[2] = CreateWeapon( cp.weaponid2 );
    if( list[2] != null )
    { 
      Transform armTrans = list[0].transform.FindChild( type != eCharaType.PLAYER ? "human:root/human:spine/human:r_arm/human:r_weapon_pos" : "human:root/human:spine/human:l_arm/human:l_weapon_pos" );
      Transform weaponTrans = list[2].transform;
      weaponTrans.parent = armTrans;
      weaponTrans.localPosition = Vector3.zero;
      weaponTrans.localScale = Vector3.one;
      weaponTrans.localRotation = Quaternion.identity;
    }
    return list;
  }
  
  /// <summary>
  /// Instantiates the weapon model by name with a null path; returns null only when the weapon
  /// table has no entry for the id.
  /// </summary>
  public static GameObject CreateWeapon( int weaponid )
  {
    weaponParameter wp = DataManager.weapon.get(weaponid);
    if( wp != null )
    {
      GameObject obj = AssetBundleManager.Get().GetObject( typeof(GameObject), wp.model, null ) as GameObject;
      GameObject weaponObj = Instantiate(obj) as GameObject;
      return weaponObj;
    }
    return null;
  }
  
  // プレイヤキャラクタ作成
  public static GameObject CreateCharacterByParam( eCharaType type, BattleParam param, string name, int x,int z )
  {
    // Converts the grid cell (x, z) to a world position, which serves as spawn point, start
    // position and first move target.
    Vector3 startPos = GroundManager.GetPos(x,z);
    GameObject		character = Instantiate( BattleManager.Get()._CharaPrefab, startPos, Quaternion.identity ) as GameObject;
    character.name = name;
    // CharaBehavior is added by type name and its fields are filled in step by step. Initialize is
    // called only at the very end, after body, material and collider are in place.
    CharaBehavior	behavior = character.AddComponent("CharaBehavior") as CharaBehavior;
    behavior._type = type;
    behavior._startPos = startPos;
    behavior._moveTarget = startPos;
    behavior._param = param;
    
    GameObject[] charaList = CreateCharacter( type, param.cid, param.weaponID );
    behavior._bodyTransform = charaList[0].transform;
    behavior._weaponTransform1 = (charaList[1] != null) ? charaList[1].transform : null;
    behavior._weaponTransform2 = (charaList[2] != null) ? charaList[2].transform : null;
    
    // 色味が違ってみえたので、シェーダを一旦破棄して再度生成する
    resetMaterialValue( charaList[0] );

    charaList[0].name = "cha_body";
    // The body becomes a child of the prefab instance at the standard character offset; bosses
    // then replace that offset with the boss offset and resize the prefab's Scope child.
    behavior._bodyTransform.parent = character.transform;
    
    behavior._bodyTransform.localPosition = GroundManager.GetOffsetChara();
    if( param.moveType == MOVE_TYPE.BOSS )
    {
      behavior._bodyTransform.localPosition = GroundManager.GetOffsetBoss();
      Transform scopeTrans = character.transform.FindChild("Scope");
      scopeTrans.localPosition = new Vector3( -0.4f, 0.002f, -1.05f );
      scopeTrans.localScale = new Vector3( 4.9f, 0.0f, 1.2f );
    }
    
    // アニメーション設定
    behavior._anim = charaList[0].animation;
    behavior._animPhisics = true;
    // The motion list is looked up again from the character table so its bone type can be passed
    // to CharaMotionEvent, together with the behavior it works with.
    CharaMotionList cml = ParameterManager.GetCharaMotionList( DataManager.chara.get( param.cid ).motionid );
    CharaMotionEvent evt = charaList[0].AddComponent("CharaMotionEvent") as CharaMotionEvent;
    evt.Initialize( behavior, cml._boneType );
    
    // CharaMaterial is initialized with the side, and its bounds radius sizes the trigger collider
    // below.
    CharaMaterial mat = charaList[0].AddComponent<CharaMaterial>();
    behavior._charaMat = mat;
    mat.InitDirection(type);
    
    // Every body is tagged Character, but only players are moved to the Player layer; other bodies
    // keep the layer of the instantiated model.
    charaList[0].tag = "Character";
    if( type == eCharaType.PLAYER )
    {
      charaList[0].layer = LayerMask.NameToLayer( "Player" );
    }
    SphereCollider col = charaList[0].AddComponent<SphereCollider>();
    col.isTrigger = true;
    // The collider sits on the scaled body, so the radius is divided by the body's y scale to
    // cancel modelscale. For example, a bounds radius of 1.2 at scale 2 gives rad 0.6 in local
    // units, and raising the center by rad puts the sphere's bottom on the body's origin.
    float rad = mat.GetBoundsRadius() / behavior._bodyTransform.localScale.y;
    col.center = new Vector3( 0, rad, 0 );
    col.radius = rad;
    
    // 初期向きを90度左回転して(0,0,0)がカメラ中央を向くように
    behavior._bodyTransform.Rotate( new Vector3( 45.0f, 0.0f, 0.0f ) );
    // Rotate works in the body's own axes: after the 45 degree tilt about X, this turn about Y is
    // 225 degrees for players and 135 for others, so the two sides face directions 90 degrees
    // apart.
    behavior._bodyTransform.Rotate( new Vector3( 0.0f, (type == eCharaType.PLAYER) ? 225 : 135, 0.0f ) );
    
    behavior.Initialize();
    
    return character;
  }
  
  // パラメータ整合性チェック
  public static bool CheckValidate( charaParameter cp )
  {
    // Each failed check logs an error and clears this flag; most checks also overwrite the bad
    // field with a fallback, so cp is repaired in place and the caller learns only that something
    // was wrong.
    bool isValidate = true;
    // A jobtype at or above JOB_TYPE.MAX falls back to WARRIOR, an inihp of zero or less becomes
    // 1, and a first skill id at or above SKILL_TYPE.MAX becomes -1.
    if( cp.jobtype >= (int)JOB_TYPE.MAX )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : JobType Error." );
      isValidate = false;
      cp.jobtype = (int)JOB_TYPE.WARRIOR;
    }
    if( cp.inihp <= 0 )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : InitHP Error." );
      isValidate = false;
      cp.inihp = 1;
    }
    if( cp.skillid[0] >= (int)SKILL_TYPE.MAX )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : SkillID Error." );
      isValidate = false;
      cp.skillid[0] = -1;
    }
    // Index 0 is checked against SKILL_TYPE; the other slots must exist in the skill table and
    // are reset to 0 when they do not.
    for( int i=1; i<cp.skillid.Length; ++i )
    {
      skillParameter sp = DataManager.skill.get(cp.skillid[i]);
      if( sp == null )
      {
        DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : SkillID[" + cp.skillid[i] + "] Error." );
        cp.skillid[i] = 0;
        isValidate = false;
      }
    }
    bool isleaderModeExist = false;
    // Searches the behavior table for an entry with the same side, move type and battle type.
    // Without a match, movetype falls back to 0 for players or 1 for enemies, and battletype falls
    // back to 1.
    eCharaType ctype = (cp.IsPlayer()) ? eCharaType.PLAYER : eCharaType.ENEMY;
    foreach( sBehaviorMode bmode in Constants._BehaviorModeArray )
    {
      if( bmode._charaType == ctype && (int)bmode._moveType == cp.movetype && (int)bmode._battleType == cp.battletype )
      {
        isleaderModeExist = true;
      }
    }
    if( isleaderModeExist == false )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : Behavior Error." );
      cp.movetype = (ctype == eCharaType.PLAYER) ? 0 : 1;
      cp.battletype = 1;
      isValidate = false;
    }
    
    // A motion id unknown to ParameterManager is replaced by 1.
    CharaMotionList cml = ParameterManager.GetCharaMotionList( cp.motionid );
    if( cml == null )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ":" + cp.name + ")] : MotionID Error." );
      cp.motionid = 1;
      isValidate = false;
    }
    
    // Only a String.Empty name is caught, and it is logged but not replaced, so the Load and
    // Create methods still build a clip name from the side prefix alone; a null name passes this
    // check.
    if( cp.spmotname == String.Empty )
    {
      DebugUtils.LogError( "[charaParameter(" + cp.cid + ")] : SpMotionName Error." );
      isValidate = false;
    }
    
    return isValidate;
  }
}
