namespace Lanteno.Rummage.Interfaces.Business
{
    /// <summary>
    /// Loads the data Rummage starts from
    /// </summary>
    public interface IInitialDataLoad
    {
    }
}
