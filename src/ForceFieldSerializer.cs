/*
 * Adds the force value of the object's FlowForceField under the key "force" to the data the base
 * serializer writes and reads, with the base part running first in both directions.
 */
using UnityEngine;

public class ForceFieldSerializer : SimulationFieldSerializer
{
  #region Serializable Object
  public override SerializableObjectData GetSerializedData()
  {
    SerializableObjectData data = base.GetSerializedData();
    FlowForceField forceField = GetComponent<FlowForceField>();
    data.AddData("force", forceField.force);
    return data;
  }

  public override void Deserialize(SerializableObjectData data)
  {
    base.Deserialize(data);
    FlowForceField forceField = GetComponent<FlowForceField>();
    forceField.force = data.GetData<Flowmap.FluidForce>("force");
  }
  #endregion
}
