namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// What makes a guidance hint show: a click on its control, the control loading, or the
    /// control becoming visible.
    /// </summary>
    public enum GuidanceTriggersEnum
    {
        Click,
        Load,
        Visible
    }
}
