namespace Welririx.UI.Web.Controls
{
    /// <summary>The page's renderer; CBlock's answer is rendered by its CommandContainer.</summary>
    public class Renderer
    {
    }
}
