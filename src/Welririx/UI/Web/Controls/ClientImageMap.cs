namespace Welririx.UI.Web.Controls
{
    /// <summary>The clickable areas of a generated image.</summary>
    public class ClientImageMap
    {
    }
}
