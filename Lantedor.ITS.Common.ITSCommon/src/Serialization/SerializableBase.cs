namespace ITSCommon.Serialization
{
    /// <summary>
    /// Base of the data classes that requests and responses carry; SerializationHelper writes
    /// them as JSON.
    /// </summary>
    public abstract class SerializableBase<T>
        where T : SerializableBase<T>
    {
    }
}
