namespace Beldevo.Brabetra.Process.Resolver
{
    /// <summary>The resolver of the Compose nodes (node type 401): each row is a ComposeNode.</summary>
    public class ComposeNodeResolver : NodeResolver
    {
        public ComposeNodeResolver()
            : base(node => new ComposeNode(node))
        {
        }
    }
}
