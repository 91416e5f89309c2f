namespace Velviza.FRS.Database.DataCollections
{
    /// <summary>
    /// Listable interface.
    /// </summary>
    public interface IListable
    {
    }
}
