namespace Slam.FieldTypes
{
    /// <summary>
    /// The kind of a SLAM field action, set through SlamFieldActionAttribute.ActionType.
    /// </summary>
    public enum SlamFieldActionType
    {
    }
}
