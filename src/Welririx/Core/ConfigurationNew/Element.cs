namespace Welririx.Core.ConfigurationNew
{
    /// <summary>An element of Welririx8.config that a client may be handed as it is.</summary>
    public abstract class Element
    {
    }
}
