namespace Lanteno.Rummage.Interfaces.Enums
{
    /// <summary>
    /// The kind of data a tag holds
    /// </summary>
    public enum TagDataTypeEnum
    {
    }
}
