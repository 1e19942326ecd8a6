/*
 * Loads an effect prefab from Resources under "Effect/", instantiates it, places and scales it,
 * optionally turns it around, and schedules its destruction.
 */
using UnityEngine;

/// <summary>
/// エフェクトのインスタンスを管理するクラス
/// </summary>
public class EffectManager : ScriptableObject
{
    /// <summary>
    /// エフェクトを生成する
    /// </summary>
    /// <param name="prefabName">生成するエフェクトのPrefab名</param>
    /// <param name="position">座標</param>
    /// <param name="scale">大きさ</param>
    /// <returns>生成したエフェクトのTransform</returns>
    public static Transform SetParticleSystem(string prefabName, Vector3 position, Vector3 scale)
    {
        return SetParticleSystem(prefabName, position, scale, true);
    }

    /// <summary>
    /// エフェクトを生成する
    /// </summary>
    /// <param name="prefabName">生成するエフェクトのPrefab名</param>
    /// <param name="position">座標</param>
    /// <param name="scale">大きさ</param>
    /// <returns>生成したエフェクトのTransform</returns>
    public static Transform SetParticleSystem(string prefabName, Vector3 position, Vector3 scale, bool bDirForward)
    {

        Object prefab = Resources.Load("Effect/" + prefabName);
        DebugUtils.Assert(prefab != null, "Effect Data not found : Effect/" + prefabName);

        GameObject objInstancePref = Instantiate(prefab) as GameObject;

        ParticleSystem particleSystem = objInstancePref.GetComponentInChildren<ParticleSystem>();
        
        Transform transformEffect = objInstancePref.transform;
        transformEffect.position = position;
        transformEffect.localScale = scale;
        // Reversing turns the effect 180° about Y and flips the texture vertically on the first
        // ParticleSystem found in its children.
        if (!bDirForward) {
            transformEffect.Rotate(new Vector3(0, 180, 0));
            if (particleSystem != null) {
                particleSystem.renderer.material.SetTextureScale("_MainTex", new Vector2(1f, -1f));
            }
        }

        // Lifetime is the duration plus 1 s: a 2 s system lasts 3 s, and without a ParticleSystem
        // it lasts 1 s. The returned Transform is destroyed after that.
        float destroyTime = ((particleSystem != null) ? particleSystem.duration : 0f) + 1f;
        Destroy(objInstancePref, destroyTime);

        return transformEffect;
    }
}
