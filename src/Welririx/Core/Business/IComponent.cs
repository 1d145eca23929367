namespace Welririx.Core.Business
{
    /// <summary>A business component: one record of a table, found by its primary key.</summary>
    public interface IComponent
    {
        string Moniker { get; }
        object PrimaryKey { get; set; }
        bool IsNullRec { get; }
        Result LoadByKey();
        Result LoadWithPartialID(string id);
        object GetProperty(string name);
        SchemaTable GetTheSchemaTable();
    }
}
