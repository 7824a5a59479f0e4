namespace ITSCommon.Serialization
{
    public enum SerializerType
    {
        JsonSerializer
    }
}
