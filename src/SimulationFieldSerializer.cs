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
        data.AddData("falloff", falloffTextureAsset != null ? falloffTextureAsset.Guid : string.Empty);

        return data;
    }

    public override void Deserialize(SerializableObjectData data) {
        base.Deserialize(data);

        FlowSimulationField field = GetComponent<FlowSimulationField>();

        field.strength = data.GetData<float>("strength");
        falloffTextureAsset = SerializableObjectData.GetTextureAsset(data.GetData<string>("falloff"));
        field.falloffTexture = falloffTextureAsset.Texture as Texture2D;
    }

    public override void OnAssetChanged(AssetData asset) {
        TextureAsset textureAsset = (TextureAsset) asset;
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
