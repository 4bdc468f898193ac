/*
 * Keeps a fixed set of Latin, Cyrillic and German letters, digits and symbols pre-rendered in two
 * fonts' dynamic textures at several sizes, for the life of the app.
 */
using UnityEngine;

public class FontTextureCachePopulator : MonoBehaviour
{
    private const string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZАаБбВвГгДдЕеЁёЖжЗзИиЙйКкЛлМмНнОоПпРрСсТтУуФфХхЦцЧчШшЩщЪъЫыЬьЭэЮюЯяÄäÖöÜüß0123456789!@#$%^&*()-_+=~`[]{}|\\:;\"'<>,.?/ ";

    [SerializeField] private Font _fontA;
    [SerializeField] private Font _fontB;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);

        // The static event fires for any font whose texture is rebuilt, so the handler re-requests
        // the glyphs for that font too, not only for the two fields.
        Font.textureRebuilt += FontOnTextureRebuilt;
        FontOnTextureRebuilt(_fontA);
        FontOnTextureRebuilt(_fontB);
    }

    private void FontOnTextureRebuilt(Font font)
    {
        font.RequestCharactersInTexture(Chars, 30);
        font.RequestCharactersInTexture(Chars, 40);
        font.RequestCharactersInTexture(Chars, 50);
        font.RequestCharactersInTexture(Chars, 48);
        font.RequestCharactersInTexture(Chars, 60);
        // Size 73 is requested only for the first font.
        if (font == _fontA)
        {
            font.RequestCharactersInTexture(Chars, 73);
        }
    }
}
