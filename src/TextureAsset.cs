/*
 * Pairs AssetData's identity with a loaded Unity Texture and names the texture after the asset.
 * Raw textures also record their width, height and byte order, and get a separate preview texture
 * built from the loaded one. Destroy releases both the texture and the preview.
 */
using UnityEngine;

[System.Serializable]
public class TextureAsset : AssetData
{
    //Constructors
    public TextureAsset(string name, string path, Texture texture) : base(name, path)
    {
        this.Texture = texture;
        // Unity's bool conversion skips a null or already destroyed texture.
        if(this.Texture) { this.Texture.name = name; }
        IsRaw = false;
    }

    public TextureAsset(string guid, string name, string path, Texture texture) : base(guid, name, path)
    {
        this.Texture = texture;
        if (this.Texture) { this.Texture.name = name; }
        IsRaw = false;
    }

    public TextureAsset(string name, string path, Texture texture, int width, int height, ByteOrder byteOrder) : base(name, path)
    {
        this.Texture = texture;
        if (this.Texture) { this.Texture.name = name; }
        // Raw constructors record dimensions and byte order, then build the preview. This must
        // happen after Texture is set, because CreateRawPreview reads it.
        IsRaw = true;
        RawWidth = width;
        RawHeight = height;
        RawByteOrder = byteOrder;
        CreateRawPreview();
    }

    public TextureAsset(string guid, string name, string path, Texture texture, int width, int height, ByteOrder byteOrder) : base(guid, name, path)
    {
        this.Texture = texture;
        if (this.Texture) { this.Texture.name = name; }
        IsRaw = true;
        RawWidth = width;
        RawHeight = height;
        RawByteOrder = byteOrder;
        CreateRawPreview();
    }

    
    //Properties
    public Texture Texture { get; private set; }
    public Texture PreviewTexture { get; private set; }
    public bool IsRaw { get; private set; }
    public int RawWidth { get; private set; }
    public int RawHeight { get; private set; }
    public ByteOrder RawByteOrder { get; private set; }

    private void CreateRawPreview()
    {
        if(Texture != null)
        {
            // The "as" cast yields null when Texture is not a Texture2D.
            PreviewTexture = Flowmap.TextureUtilities.GetRawPreviewTexture(Texture as Texture2D);
        }
    }

    //Methods
    public override void Destroy()
    {
        base.Destroy();

        // The preview is its own object, so it needs its own Destroy call. Both are checked first,
        // because non-raw assets never create a preview.
        if (this.Texture) { Object.Destroy(this.Texture); }
        if (this.PreviewTexture) { Object.Destroy(this.PreviewTexture); }

        this.Texture = null;
        this.PreviewTexture = null;
    }
}
