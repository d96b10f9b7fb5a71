/*
 * Saves and restores a FlowSimulationField's strength and falloff texture on top of the base
 * object data. The falloff is stored as a texture-library guid, and the cached falloff asset is
 * kept current when library assets change.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using UnityEngine;
using UnityEngine.Sprites;

public class SimulationFieldSerializer : SerializableObject {

    public TextureAsset falloffTextureAsset;

    public override SerializableObjectData GetSerializedData() {
        SerializableObjectData data = base.GetSerializedData();

        FlowSimulationField field = GetComponent<FlowSimulationField>();

        data.AddData("strength", field.strength);
        // No asset is saved as an empty string, which GetTextureAsset maps to the library's
        // null-texture entry on load.
        data.AddData("falloff", falloffTextureAsset != null ? falloffTextureAsset.Guid : string.Empty);

        return data;
    }

    public override void Deserialize(SerializableObjectData data) {
        base.Deserialize(data);

        FlowSimulationField field = GetComponent<FlowSimulationField>();

        // A missing key yields 0.
        field.strength = data.GetData<float>("strength");
        falloffTextureAsset = SerializableObjectData.GetTextureAsset(data.GetData<string>("falloff"));
        // A guid that the library no longer holds falls back to the "None" entry, as in OnAssetChanged.
        if (falloffTextureAsset == null) falloffTextureAsset = TextureLibrary.GetTextureAsset(null);
        field.falloffTexture = falloffTextureAsset.Texture as Texture2D;
    }

    public override void OnAssetChanged(AssetData asset) {
        // A falloff cleared in the inspector (null) has no asset to follow.
        if (falloffTextureAsset == null) return;
        TextureAsset textureAsset = (TextureAsset) asset;
        // When the changed asset carries the same guid, the field takes its new texture. Otherwise
        // the cached asset is checked for removal from the library.
        if (textureAsset != null && textureAsset.Guid == falloffTextureAsset.Guid) {
            falloffTextureAsset = textureAsset;
            FlowSimulationField field = GetComponent<FlowSimulationField>();
            field.falloffTexture = falloffTextureAsset.Texture as Texture2D;
        }
        else {
            if (TextureLibrary.GetTextureAssetWithGuid(falloffTextureAsset.Guid) == null) {
                falloffTextureAsset = TextureLibrary.GetTextureAsset(null);
            }
        }
    }
    
}
