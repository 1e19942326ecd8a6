/*
 * Shows one texture from _sampleTex on a UITexture and lets UI messages step to the next texture,
 * toggle a 90-degree rotation or leave for the Map sequence. The current index is static, so every
 * instance shares it and it keeps its value after this object is destroyed.
 */
using UnityEngine;

public class SampleGUIViewer : MonoBehaviour
{
    public Texture2D[]  _sampleTex;     // 読み込むテクスチャ

    static   int        _texIndex = 0;
    Transform           _myTrans;
    UITexture           _uiTex;
    int                 _rotAngle;

    void Start()
    {
        _myTrans = this.gameObject.transform;             // 自分のTransform取得
        _uiTex = gameObject.GetComponent<UITexture>();

        _uiTex.material.mainTexture = _sampleTex[_texIndex];
        _rotAngle = 0;
    }

    void Update()
    {
    }

    // 次のテクスチャへ
    void Next()
    {
        _texIndex++;
        // Wraps around, so with three textures index 2 advances to 0; the quad is then resized to
        // the texture's pixel width and height.
        _texIndex %= _sampleTex.Length;

        Texture2D   tex = _sampleTex[ _texIndex ];

        _uiTex.material.mainTexture = tex;

        int     w = tex.width;
        int     h = tex.height;

        Vector3     scale = _myTrans.localScale;
        scale.x = w;
        scale.y = h;
        _myTrans.localScale = scale;
    }

    // 回転
    void Rotate()
    {
        if (_rotAngle == 0) {
            _myTrans.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);
            _rotAngle = 90;
        }
        else {
            _myTrans.localRotation = Quaternion.AngleAxis(0f, Vector3.forward);
            _rotAngle = 0;
        }
    }

    void Back()
    {
        SequenceManager.ChangeSequence( "Map" );
    }
}
