namespace v1
{
    /// <summary>
    /// Reader of the current values; Data_v1 only holds a field of this type.
    /// </summary>
    class ReadCurrentData
    {
    }
}
